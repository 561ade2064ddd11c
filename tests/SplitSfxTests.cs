using System;
using System.IO;
using System.Linq;
using Xceed.FileSystem;
using Xceed.Zip;
using Xceed.Zip.Sfx;
using Xunit;
using Sic = System.IO.Compression;

namespace Xceed.Tests
{
  /// <summary>
  /// This class shares the licence collection because its constructor opens the static LicenseGate.
  /// </summary>
  [Collection( "Licence" )]
  public class SplitSfxTests : IDisposable
  {
    private readonly string m_folder;

    public SplitSfxTests()
    {
      LicenseGate.Open();
      m_folder = System.IO.Path.Combine( System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() );
      Directory.CreateDirectory( m_folder );
    }

    public void Dispose()
    {
      // The cached handlers are cleared before the folder and its parts are deleted.
      ZipArchive.ClearCachedZipHandlers();
      Directory.Delete( m_folder, true );
    }

    private string PathOf( string name )
    {
      return System.IO.Path.Combine( m_folder, name );
    }

    private static byte[] Data( int size, int seed )
    {
      byte[] data = new byte[ size ];

      new Random( seed ).NextBytes( data );
      return data;
    }

    /// <summary>
    /// Three entries of 30000 bytes that don't compress, in parts of at most 40000 bytes (or the
    /// size given); spanned when events are given.
    /// </summary>
    private ZipArchive WriteSplit( SplitNameFormat format, ZipEvents events = null, long splitSize = 40000 )
    {
      ZipArchive archive = new ZipArchive( new DiskFile( this.PathOf( "s.zip" ) ) );

      archive.BeginUpdate();
      archive.SplitSize = splitSize;
      archive.SplitNameFormat = format;
      // Spanning is on only when events are given, because each disk then comes from the
      // DiskRequired handler.
      archive.AllowSpanning = ( events != null );

      for( int i = 0; i < 3; i++ )
        ZipArchiveTests.Write( archive.GetFile( "f" + i + ".bin" ), Data( 30000, i ) );

      archive.EndUpdate( events ?? new ZipEvents(), null );
      return archive;
    }

    private void AssertParts( params string[] names )
    {
      Assert.Equal( names.OrderBy( name => name, StringComparer.Ordinal ), Directory.GetFiles( m_folder ).Select( System.IO.Path.GetFileName ).OrderBy( name => name, StringComparer.Ordinal ) );
      Assert.All( Directory.GetFiles( m_folder ), part => Assert.InRange( new FileInfo( part ).Length, 1, 40000 ) );
    }

    [Theory]
    [InlineData( SplitNameFormat.WinZip, "s.z01", "s.z02" )]
    [InlineData( SplitNameFormat.XceedZipActiveX, "s.zip.001", "s.zip.002" )]
    public void SplitArchiveIsWrittenInNamedPartsReadAndUpdated( SplitNameFormat format, string first, string second )
    {
      this.WriteSplit( format );
      // The three 30000-byte entries fill two parts, and the zip file itself holds the rest as the
      // last part.
      this.AssertParts( first, second, "s.zip" );

      ZipArchive.ClearCachedZipHandlers();
      ZipArchive archive = new ZipArchive( new DiskFile( this.PathOf( "s.zip" ) ) );

      for( int i = 0; i < 3; i++ )
        Assert.Equal( Data( 30000, i ), ZipArchiveTests.Read( archive.GetFile( "f" + i + ".bin" ).OpenRead() ) );

      // Disk numbers start at 1 here. f0 starts at 0 and f1 near 30000, both in the first
      // 40000-byte part. f2 starts near 60000, in the second.
      Assert.Equal( new[] { 1, 1, 2 }, Enumerable.Range( 0, 3 ).Select( i => ( ( ZippedFile )archive.GetFile( "f" + i + ".bin" ) ).DiskNumber ) );

      // The update reads the parts and writes them anew; the part no longer needed goes.
      archive.SplitSize = 40000;
      archive.SplitNameFormat = format;
      archive.GetFile( "f1.bin" ).Delete();
      ZipArchive.ClearCachedZipHandlers();
      archive = new ZipArchive( new DiskFile( this.PathOf( "s.zip" ) ) );

      // Item names are rooted with a backslash.
      Assert.Equal( new[] { "\\f0.bin", "\\f2.bin" }, archive.GetItems( false ).Select( item => item.FullName ).OrderBy( name => name ) );
      Assert.Equal( Data( 30000, 2 ), ZipArchiveTests.Read( archive.GetFile( "f2.bin" ).OpenRead() ) );
      // With f1 deleted, about 60000 bytes are left: one full part plus s.zip.
      this.AssertParts( first, "s.zip" );

      // Updated after a reopen, unsplit: the old parts go, whatever their naming.
      archive.GetFile( "f0.bin" ).Delete();
      this.AssertParts( "s.zip" );
    }

    /// <summary>
    /// The central directory's second record doesn't fit on the part where the first one is: it
    /// goes whole to the last part, whose end record counts the two records on it.
    /// </summary>
    [Fact]
    public void CentralDirectoryCrossingToTheLastPartKeepsItsRecordsWhole()
    {
      this.WriteSplit( SplitNameFormat.WinZip, null, 45231 );

      byte[] last = File.ReadAllBytes( this.PathOf( "s.zip" ) );

      // The last part starts with a central directory file header (signature 0x02014B50).
      Assert.Equal( 0x02014B50, BitConverter.ToInt32( last, 0 ) );
      // The end of central directory record is 22 bytes long, and these four 16-bit fields start 4
      // bytes into it. They read: this disk 2, central directory starts on disk 1, 2 records on
      // this disk, 3 records in all.
      Assert.Equal( new[] { 2, 1, 2, 3 }, Enumerable.Range( 0, 4 ).Select( i => ( int )BitConverter.ToUInt16( last, last.Length - 18 + 2 * i ) ) );

      ZipArchive.ClearCachedZipHandlers();
      Assert.Equal( Data( 30000, 2 ), ZipArchiveTests.Read( new ZipArchive( new DiskFile( this.PathOf( "s.zip" ) ) ).GetFile( "f2.bin" ).OpenRead() ) );
    }

    [Fact]
    public void DiskRequiredHandlerPointsAtAMovedPartOrFails()
    {
      this.WriteSplit( SplitNameFormat.None );
      // Moving the first part means opening the archive has to ask the handler for disk 1.
      File.Move( this.PathOf( "s.z01" ), this.PathOf( "moved" ) );

      ZipEvents events = new ZipEvents();
      DiskRequiredAction answer = DiskRequiredAction.Fail;

      events.DiskRequired += ( sender, e ) =>
      {
        // The handler sees disk 1 asked for reading under its usual name, with Fail as the default
        // action.
        Assert.Equal( new object[] { 1, DiskRequiredReason.Reading, "s.z01", DiskRequiredAction.Fail }, new object[] { e.DiskNumber, e.Reason, e.ZipFile.Name, e.Action } );
        e.ZipFile = new DiskFile( this.PathOf( "moved" ) );
        e.Action = answer;
      };

      ZipArchive.ClearCachedZipHandlers();
      // A Fail answer makes the open throw, even though a file was supplied.
      Assert.Throws<ZipIOException>( () => new ZipArchive( events, null, new DiskFile( this.PathOf( "s.zip" ) ) ) );

      answer = DiskRequiredAction.Continue;
      ZipArchive archive = new ZipArchive( events, null, new DiskFile( this.PathOf( "s.zip" ) ) );

      // f0's data is on the moved part, so reading it needs the events too.
      Assert.Equal( Data( 30000, 0 ), ZipArchiveTests.Read( archive.GetFile( "f0.bin" ).OpenRead( events, null ) ) );
    }

    [Fact]
    public void SpannedArchiveTakesEachDiskFromTheHandler()
    {
      ZipEvents events = new ZipEvents();

      // As on removable media: each disk before the last (the zip file itself) has the same name.
      events.DiskRequired += ( sender, e ) =>
      {
        // Disks 1 and 2 each sit in their own folder as s.zip. Disk 3 is the zip file itself and
        // keeps the file it was given.
        if( e.DiskNumber < 3 )
          e.ZipFile = new DiskFolder( this.PathOf( e.DiskNumber.ToString() ) ).GetFile( "s.zip" );

        e.Action = DiskRequiredAction.Continue;
      };

      Directory.CreateDirectory( this.PathOf( "1" ) );
      Directory.CreateDirectory( this.PathOf( "2" ) );
      this.WriteSplit( SplitNameFormat.None, events );

      // Both earlier disks are filled exactly to the 40000-byte split size.
      Assert.Equal( new long[] { 40000, 40000 }, new[] { "1", "2" }.Select( disk => new FileInfo( this.PathOf( disk + "/s.zip" ) ).Length ) );

      ZipArchive.ClearCachedZipHandlers();
      ZipArchive archive = new ZipArchive( events, null, new DiskFile( this.PathOf( "s.zip" ) ) );

      Assert.Equal( Data( 30000, 1 ), ZipArchiveTests.Read( archive.GetFile( "f1.bin" ).OpenRead( events, null ) ) );
    }

    [Fact]
    public void SfxPrefixStubComesFirstAndTheArchiveStillReads()
    {
      byte[] stub = Data( 5000, 9 );

      File.WriteAllBytes( this.PathOf( "stub" ), stub );

      ZipArchive archive = new ZipArchive( new DiskFile( this.PathOf( "x.exe" ) ) );

      ZipArchiveTests.Write( archive.GetFile( "a.txt" ), Data( 2000, 1 ) );
      // The prefix is set after the entry is written, and the stub must still come first in the
      // file.
      archive.SfxPrefix = new SfxPrefix( new DiskFile( this.PathOf( "stub" ) ) );

      Assert.Equal( stub, File.ReadAllBytes( this.PathOf( "x.exe" ) ).Take( stub.Length ) );

      ZipArchive.ClearCachedZipHandlers();
      Assert.Equal( Data( 2000, 1 ), ZipArchiveTests.Read( new ZipArchive( new DiskFile( this.PathOf( "x.exe" ) ) ).GetFile( "a.txt" ).OpenRead() ) );

      // A second ZIP reader must also find the entry behind the 5000-byte stub.
      using( Sic.ZipArchive zip = Sic.ZipFile.OpenRead( this.PathOf( "x.exe" ) ) )
        Assert.Equal( Data( 2000, 1 ), ZipArchiveTests.Read( zip.GetEntry( "a.txt" ).Open() ) );
    }
  }
}
