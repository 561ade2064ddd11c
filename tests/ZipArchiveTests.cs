using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xceed.Compression;
using Xceed.FileSystem;
using Xceed.Zip;
using Xunit;
using Sic = System.IO.Compression;

namespace Xceed.Tests
{
  /// <summary>
  /// xUnit never runs two test classes of the same collection in parallel.
  /// </summary>
  [Collection( "Licence" )]
  public class ZipArchiveTests : IDisposable
  {
    private readonly string m_folder;

    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own random folder, removed
    /// again in Dispose.
    /// </summary>
    public ZipArchiveTests()
    {
      LicenseGate.Open();
      m_folder = System.IO.Path.Combine( System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() );
      Directory.CreateDirectory( m_folder );
    }

    public void Dispose()
    {
      // The delete is recursive because the tests leave archives and extracted folders inside.
      Directory.Delete( m_folder, true );
    }

    private string PathOf( string name )
    {
      return System.IO.Path.Combine( m_folder, name );
    }

    private ZipArchive Open( string name )
    {
      return new ZipArchive( new DiskFile( this.PathOf( name ) ) );
    }

    /// <summary>
    /// Bytes cycle through 0 to 60, so the data repeats every 61 bytes and compresses; for i = 9,
    /// 63 % 61 gives 2.
    /// </summary>
    private static byte[] Data( int size )
    {
      byte[] data = new byte[ size ];

      for( int i = 0; i < size; i++ )
        data[ i ] = ( byte )( ( i * 7 ) % 61 );

      return data;
    }

    internal static void Write( AbstractFile file, byte[] data )
    {
      using( Stream stream = file.CreateWrite() )
        stream.Write( data, 0, data.Length );
    }

    internal static byte[] Read( Stream stream )
    {
      using( stream )
      using( MemoryStream memory = new MemoryStream() )
      {
        stream.CopyTo( memory );
        return memory.ToArray();
      }
    }

    private static string[] Names( ZipArchive archive )
    {
      // Names are sorted ordinally so the expected arrays have a fixed order. They start with a
      // backslash, and folders end with one.
      return archive.GetItems( true ).Select( item => item.FullName ).OrderBy( name => name, StringComparer.Ordinal ).ToArray();
    }

    [Fact]
    public void WrittenArchiveReadsWithSystemIOCompressionAndSharpCompress()
    {
      ZipArchive archive = this.Open( "a.zip" );

      Write( archive.GetFile( "one.txt" ), Data( 5000 ) );
      Write( archive.GetFolder( "sub" ).GetFile( "two.bin" ), Data( 70000 ) );
      // An empty folder needs its own entry, which shows as "empty/" below, while "sub/" comes
      // with the file inside it.
      archive.GetFolder( "empty" ).Create();

      using( Sic.ZipArchive zip = Sic.ZipFile.OpenRead( this.PathOf( "a.zip" ) ) )
      {
        Assert.Equal( new[] { "empty/", "one.txt", "sub/", "sub/two.bin" }, zip.Entries.Select( e => e.FullName ).OrderBy( n => n, StringComparer.Ordinal ).ToArray() );
        Assert.Equal( Data( 70000 ), Read( zip.GetEntry( "sub/two.bin" ).Open() ) );
      }

      using( SharpCompress.Archives.Zip.ZipArchive zip = SharpCompress.Archives.Zip.ZipArchive.Open( this.PathOf( "a.zip" ) ) )
      {
        // SharpCompress keys use the forward slash form.
        SharpCompress.Archives.Zip.ZipArchiveEntry entry = zip.Entries.First( e => e.Key == "one.txt" );

        Assert.Equal( Data( 5000 ), Read( entry.OpenEntryStream() ) );
      }
    }

    [Fact]
    public void ArchiveWrittenBySystemIOCompressionReadsAndExtracts()
    {
      using( Sic.ZipArchive zip = Sic.ZipFile.Open( this.PathOf( "b.zip" ), Sic.ZipArchiveMode.Create ) )
      {
        using( Stream stream = zip.CreateEntry( "x/y.txt" ).Open() )
          stream.Write( Data( 3000 ), 0, 3000 );

        // This is a zero-length Stored entry, opened and closed without writing.
        zip.CreateEntry( "z.bin", Sic.CompressionLevel.NoCompression ).Open().Close();
      }

      ZipArchive archive = this.Open( "b.zip" );

      // No "x/" entry was written, yet the folder is listed because "x/y.txt" implies it.
      Assert.Equal( new[] { "\\x\\", "\\x\\y.txt", "\\z.bin" }, Names( archive ) );

      DiskFolder target = new DiskFolder( this.PathOf( "out" ) );

      // Copying the folder itself places it under the target, hence "out/x/y.txt".
      archive.GetFolder( "x" ).CopyTo( target, true );
      Assert.Equal( Data( 3000 ), File.ReadAllBytes( this.PathOf( "out/x/y.txt" ) ) );
      Assert.Equal( 3000, archive.GetFolder( "x" ).GetFile( "y.txt" ).Size );

      // These entries are packed by SharpCompress with methods that System.IO.Compression doesn't
      // write.
      foreach( SharpCompress.Common.CompressionType type in new[] { SharpCompress.Common.CompressionType.BZip2, SharpCompress.Common.CompressionType.LZMA, SharpCompress.Common.CompressionType.PPMd } )
      {
        using( Stream stream = File.Create( this.PathOf( type + ".zip" ) ) )
        using( SharpCompress.Writers.Zip.ZipWriter writer = new SharpCompress.Writers.Zip.ZipWriter( stream, new SharpCompress.Writers.Zip.ZipWriterOptions( type ) ) )
          writer.Write( "w.bin", new MemoryStream( Data( 9000 ) ), DateTime.Now );

        // The file name comes from the enum name, such as "BZip2.zip".
        Assert.Equal( Data( 9000 ), Read( this.Open( type + ".zip" ).GetFile( "w.bin" ).OpenRead() ) );
      }
    }

    [Fact]
    public void UpdatesLeaveTheOtherEntriesIntact()
    {
      ZipArchive archive = this.Open( "c.zip" );

      Write( archive.GetFile( "keep.txt" ), Data( 100 ) );
      Write( archive.GetFile( "replace.txt" ), Data( 200 ) );
      Write( archive.GetFile( "rename.txt" ), Data( 300 ) );
      Write( archive.GetFile( "delete.txt" ), Data( 400 ) );

      File.WriteAllBytes( this.PathOf( "keep.txt" ), Data( 150 ) );
      // Overwrites the 100-byte entry with the 150-byte disk file.
      new DiskFile( this.PathOf( "keep.txt" ) ).CopyTo( archive, true );

      // Replaces the entry and switches it to Stored, which the CompressionMethod assert checks
      // after reopening.
      using( Stream stream = ( ( ZippedFile )archive.GetFile( "replace.txt" ) ).OpenWrite( true, CompressionMethod.Stored, CompressionLevel.Normal, "" ) )
        stream.Write( Data( 250 ), 0, 250 );

      // Renaming and deleting must leave the data of the remaining entries untouched.
      archive.GetFile( "rename.txt" ).Name = "renamed.txt";
      archive.GetFile( "delete.txt" ).Delete();
      Write( archive.GetFile( "added.txt" ), Data( 500 ) );

      // A password set on a written entry repacks it with its own level.
      ZippedFile packed = ( ZippedFile )archive.GetFile( "packed.txt" );
      packed.CompressionLevel = ( CompressionLevel )9;
      Write( packed, Data( 600 ) );
      packed.EncryptionPassword = "pw";

      // A new instance over the same path is refreshed, so the asserts read what was saved.
      archive = this.Open( "c.zip" );
      archive.Refresh();

      // delete.txt and rename.txt are gone, and the ordinal sort puts "added" first.
      Assert.Equal( new[] { "\\added.txt", "\\keep.txt", "\\packed.txt", "\\renamed.txt", "\\replace.txt" }, Names( archive ) );
      Assert.Equal( Data( 150 ), Read( archive.GetFile( "keep.txt" ).OpenRead() ) );
      Assert.Equal( Data( 250 ), Read( archive.GetFile( "replace.txt" ).OpenRead() ) );
      Assert.Equal( CompressionMethod.Stored, ( ( ZippedFile )archive.GetFile( "replace.txt" ) ).CompressionMethod );
      Assert.Equal( Data( 300 ), Read( archive.GetFile( "renamed.txt" ).OpenRead() ) );
      Assert.Equal( Data( 500 ), Read( archive.GetFile( "added.txt" ).OpenRead() ) );
      packed = ( ZippedFile )archive.GetFile( "packed.txt" );
      Assert.Equal( new object[] { true, ( CompressionLevel )9 }, new object[] { packed.Encrypted, packed.CompressionLevel } );
      Assert.Equal( Data( 600 ), Read( packed.OpenRead( "pw" ) ) );
    }

    [Fact]
    public void BatchUpdateRebuildsOnceWithEventTotals()
    {
      ZipArchive archive = this.Open( "d.zip" );
      ZipEvents events = new ZipEvents();
      List<long[]> items = new List<long[]>();
      List<long[]> bytes = new List<long[]>();

      events.BuildingZipItemProgression += ( sender, e ) => items.Add( new[] { e.AllItems.Processed, e.AllItems.Total } );
      events.BuildingZipByteProgression += ( sender, e ) => bytes.Add( new[] { e.AllFilesBytes.Processed, e.AllFilesBytes.Total } );

      // Between BeginUpdate and EndUpdate the changes are held back, and the zip file doesn't
      // exist until EndUpdate writes it once.
      archive.BeginUpdate( events, null );

      for( int i = 0; i < 3; i++ )
        Write( archive.GetFile( "f" + i + ".txt" ), Data( 100000 * ( i + 1 ) ) );

      Assert.False( File.Exists( this.PathOf( "d.zip" ) ) );
      archive.EndUpdate( events, null );

      // There is one item event per file, numbered 1 to 3, each with a total of 3.
      Assert.Equal( new[] { 1L, 2L, 3L }, items.Select( item => item[ 0 ] ) );
      Assert.All( items, item => Assert.Equal( 3, item[ 1 ] ) );
      // In the last byte event, the processed count equals the total.
      Assert.Equal( bytes.Last()[ 1 ], bytes.Last()[ 0 ] );

      ZipEvents readEvents = new ZipEvents();
      List<long[]> read = new List<long[]>();

      readEvents.ReadingZipItemProgression += ( sender, e ) => read.Add( new[] { e.AllItems.Processed, e.AllItems.Total } );
      readEvents.GatheringZipContentByteProgression += ( sender, e ) => read.Add( new[] { e.AllFilesBytes.Processed, e.AllFilesBytes.Total } );
      // The cache is cleared so the constructor reads the file again and raises the reading
      // events.
      ZipArchive.ClearCachedZipHandlers();
      new ZipArchive( readEvents, null, new DiskFile( this.PathOf( "d.zip" ) ) );

      // Both handlers add to one list, and item progression comes last, at 3 of 3.
      Assert.Equal( new[] { 3L, 3L }, read.Last() );
      // The byte gathering event just before it has reached its total.
      Assert.Equal( read[ read.Count - 2 ][ 1 ], read[ read.Count - 2 ][ 0 ] );
    }

    [Theory]
    [InlineData( EncryptionMethod.Compatible, CompressionMethod.Deflated )]
    [InlineData( EncryptionMethod.WinZipAes, CompressionMethod.Deflated )]
    [InlineData( EncryptionMethod.WinZipAes, CompressionMethod.PPMd )]
    public void EncryptedEntriesNeedTheirPassword( EncryptionMethod method, CompressionMethod compression )
    {
      ZippedFile file;

      // The traditional header checks one byte, so a wrong password passes it once in 256 headers:
      // the entry is written again, with a new header, until the wrong password is refused, 3 times at most.
      for( int tries = method == EncryptionMethod.Compatible ? 3 : 1; ; tries-- )
      {
        file = ( ZippedFile )this.Open( "e.zip" ).GetFile( "secret.txt" );

        using( Stream stream = file.OpenWrite( compression, CompressionLevel.Normal, "right", method, 256 ) )
          stream.Write( Data( 1000 ), 0, 1000 );

        // After clearing the cache, the archive is reopened so the entry is read back from disk.
        ZipArchive.ClearCachedZipHandlers();
        file = ( ZippedFile )this.Open( "e.zip" ).GetFile( "secret.txt" );

        Assert.True( file.Encrypted );
        Assert.Equal( method, file.EncryptionMethod );
        Assert.Equal( Data( 1000 ), Read( file.OpenRead( "right" ) ) );

        Exception refusal = Record.Exception( () => Read( file.OpenRead( "wrong" ) ) );

        // On the last try, a wrongly accepted password fails the type assert instead of looping.
        if( refusal is InvalidDecryptionPasswordException || tries == 1 )
        {
          Assert.IsType<InvalidDecryptionPasswordException>( refusal );
          break;
        }
      }

      // Without a password, the entry is refused the same way.
      Assert.Throws<InvalidDecryptionPasswordException>( () => file.OpenRead() );
    }

    /// <summary>
    /// An empty file is an empty Stored entry, not encrypted, whatever the defaults ask.
    /// </summary>
    [Theory]
    [InlineData( "", EncryptionMethod.Compatible )]
    [InlineData( "pw", EncryptionMethod.Compatible )]
    [InlineData( "pw", EncryptionMethod.WinZipAes )]
    public void EmptyFileIsAnEmptyStoredEntry( string password, EncryptionMethod method )
    {
      File.WriteAllBytes( this.PathOf( "empty.txt" ), new byte[ 0 ] );

      ZipArchive archive = this.Open( "z.zip" );

      archive.DefaultEncryptionPassword = password;
      archive.DefaultEncryptionMethod = method;
      new DiskFile( this.PathOf( "empty.txt" ) ).CopyTo( archive, true );

      ZipArchive.ClearCachedZipHandlers();
      ZippedFile file = ( ZippedFile )this.Open( "z.zip" ).GetFile( "empty.txt" );

      // Even with a password set, nothing is written: no encryption header, a compressed size of 0
      // and a CRC of 0.
      Assert.Equal( new object[] { CompressionMethod.Stored, false, 0L, 0 }, new object[] { file.CompressionMethod, file.Encrypted, file.CompressedSize, file.Crc32 } );
      Assert.Empty( Read( file.OpenRead() ) );
    }

    [Fact]
    public void FolderMadeInTheSessionCopiesAndMovesToAnotherFolder()
    {
      ZipArchive archive = this.Open( "f.zip" );

      Write( archive.GetFile( "d/f.txt" ), Data( 10 ) );
      archive.GetFolder( "e" ).Create();
      archive.GetFolder( "g" ).Create();
      // The copy keeps "d", and the move below removes it, so only the copies under "e" and "g"
      // remain.
      archive.GetFolder( "d" ).CopyTo( archive.GetFolder( "e" ), false );
      archive.GetFolder( "d" ).MoveTo( archive.GetFolder( "g" ), false );

      Assert.Equal( new[] { "\\e\\", "\\e\\d\\", "\\e\\d\\f.txt", "\\g\\", "\\g\\d\\", "\\g\\d\\f.txt" }, Names( archive ) );
      Assert.Equal( Data( 10 ), Read( archive.GetFile( "g/d/f.txt" ).OpenRead() ) );
    }

    [Fact]
    public void CorruptFileRaisesInvalidZipStructure()
    {
      // Data bytes never exceed 60, so the 0x50 that starts every zip signature never occurs.
      File.WriteAllBytes( this.PathOf( "bad.zip" ), Data( 1000 ) );

      Assert.Throws<InvalidZipStructureException>( () => this.Open( "bad.zip" ) );

      // An archive that no attempt can open is an error too, not an empty archive.
      using( Sic.ZipArchive zip = Sic.ZipFile.Open( this.PathOf( "kept.zip" ), Sic.ZipArchiveMode.Create ) )
        zip.CreateEntry( "a.txt" );

      // Every read throws, so no attempt to open the archive succeeds.
      Assert.Throws<FileSystemNotSupportedException>( () => new ZipArchive( new UnreadableFile( this.PathOf( "kept.zip" ) ) ) );
    }

    /// <summary>
    /// A file that refuses every read, whatever the share.
    /// </summary>
    private class UnreadableFile : DiskFile
    {
      public UnreadableFile( string fullPath ) : base( fullPath ) { }

      /// <summary>
      /// Throws whatever share or options are asked for.
      /// </summary>
      protected override Stream DoOpenRead( FileSystemEventsSession session, FileShare share, FileOptions fileOptions )
      {
        throw new FileSystemNotSupportedException( this );
      }
    }

    /// <summary>
    /// A stub in front of a zip whose end records are in the Zip64 form.
    /// </summary>
    [Fact]
    public void PrefixedZip64ArchiveReadsAndKeepsItsPrefixOnUpdate()
    {
      using( Sic.ZipArchive zip = Sic.ZipFile.Open( this.PathOf( "s.zip" ), Sic.ZipArchiveMode.Create ) )
      using( Stream stream = zip.CreateEntry( "a.txt" ).Open() )
        stream.Write( Data( 800 ), 0, 800 );

      byte[] zipBytes = File.ReadAllBytes( this.PathOf( "s.zip" ) );
      // System.IO.Compression writes its end of central directory record with no comment, so the
      // record is the last 22 bytes.
      int end = zipBytes.Length - 22;

      using( FileStream file = File.Create( this.PathOf( "s.exe" ) ) )
      {
        BinaryWriter writer = new BinaryWriter( file );

        writer.Write( Data( 333 ) );
        // The zip goes in without its end record, behind a 333-byte stub. Offsets inside still
        // count from the zip's start, not the file's.
        writer.Write( zipBytes, 0, end );
        // This is the Zip64 end of central directory record; 44 is its size after the signature
        // and size fields.
        writer.Write( 0x06064b50 );
        writer.Write( 44L );
        writer.Write( ( ushort )45 );
        writer.Write( ( ushort )45 );
        // Eight zero bytes cover both 4-byte disk numbers.
        writer.Write( 0L );
        writer.Write( 1L );
        writer.Write( 1L );
        // Central directory size and offset, widened from the 4-byte fields at 12 and 16 in the
        // classic record.
        writer.Write( ( long )BitConverter.ToUInt32( zipBytes, end + 12 ) );
        writer.Write( ( long )BitConverter.ToUInt32( zipBytes, end + 16 ) );
        // The Zip64 locator holds disk 0, the record's offset (again without the stub) and one
        // disk in all.
        writer.Write( 0x07064b50 );
        writer.Write( 0 );
        writer.Write( ( long )end );
        writer.Write( 1 );
        // In this classic end record, the counts (0xFFFF) and the size and offset (0xFFFFFFFF) all
        // send the reader to the Zip64 record. The last 2 bytes are the comment length.
        writer.Write( 0x06054b50 );
        writer.Write( 0 );
        writer.Write( uint.MaxValue );
        writer.Write( ulong.MaxValue );
        writer.Write( ( ushort )0 );
      }

      ZipArchive archive = this.Open( "s.exe" );

      Assert.Equal( Data( 800 ), Read( archive.GetFile( "a.txt" ).OpenRead() ) );
      // The update rewrites the archive and must carry the stub over.
      Write( archive.GetFile( "b.txt" ), Data( 10 ) );

      // The stub must survive at the start of the file.
      Assert.Equal( Data( 333 ), File.ReadAllBytes( this.PathOf( "s.exe" ) ).Take( 333 ).ToArray() );

      using( Sic.ZipArchive zip = Sic.ZipFile.OpenRead( this.PathOf( "s.exe" ) ) )
        Assert.Equal( Data( 800 ), Read( zip.GetEntry( "a.txt" ).Open() ) );
    }

    [Fact]
    public void CopyThroughMultiThreadManager()
    {
      Directory.CreateDirectory( this.PathOf( "many" ) );

      for( int i = 0; i < 6; i++ )
        File.WriteAllBytes( this.PathOf( "many/f" + i + ".bin" ), Data( 50000 * i + 1 ) );

      ZipArchive archive = this.Open( "mt.zip" );
      FileSystemEvents events = new FileSystemEvents();
      long allFilesBytes = 0;
      // Math.Max keeps the largest figure reported, whatever order the events come in.
      events.ByteProgression += ( sender, e ) => allFilesBytes = Math.Max( allFilesBytes, e.AllFilesBytes.Processed );

      using( ZipMultiThreadManager manager = new ZipMultiThreadManager( 3 ) )
      {
        archive.MultiThreadManager = manager;
        // The folder is created in a nested operation, which must not process the copy's queue.
        new DiskFolder( this.PathOf( "many" ) ).CopyTo( events, null, archive, true );
      }

      // The sizes are 1, 50001, ..., 250001, so 50000 × (0+1+...+5) + 6 = 750006.
      Assert.Equal( 750006, allFilesBytes );

      using( Sic.ZipArchive zip = Sic.ZipFile.OpenRead( this.PathOf( "mt.zip" ) ) )
      {
        for( int i = 0; i < 6; i++ )
          Assert.Equal( Data( 50000 * i + 1 ), Read( zip.GetEntry( "many/f" + i + ".bin" ).Open() ) );
      }
    }

    [Fact]
    public void EntryMetadataSurvivesTheRebuild()
    {
      DateTime written = new DateTime( 2011, 3, 4, 5, 6, 7 );
      ZipArchive archive = this.Open( "m.zip" );
      ZippedFile file = ( ZippedFile )archive.GetFile( "\u00e9t\u00e9.txt" );

      // The encoding is set before writing, so the name is stored in it; it reads back as the
      // file's TextEncoding.
      archive.DefaultTextEncoding = TextEncoding.Unicode;
      file.CompressionMethod = CompressionMethod.Deflated64;
      file.CompressionLevel = ( CompressionLevel )9;
      Write( file, Data( 4000 ) );
      // These are set after the data is written and must still survive the reopening.
      file.Comment = "note";
      file.CreationDateTime = written.AddYears( -1 );
      archive.Comment = "archive note";
      file.LastWriteDateTime = written;

      ZipArchive.ClearCachedZipHandlers();
      archive = this.Open( "m.zip" );
      file = ( ZippedFile )archive.GetFile( "\u00e9t\u00e9.txt" );

      Assert.Equal( CompressionMethod.Deflated64, file.CompressionMethod );
      Assert.Equal( ( CompressionLevel )9, file.CompressionLevel );
      Assert.Equal( "note", file.Comment );
      Assert.Equal( "archive note", archive.Comment );
      Assert.Equal( written, file.LastWriteDateTime );
      Assert.Equal( written.AddYears( -1 ), file.CreationDateTime );
      Assert.Equal( TextEncoding.Unicode, file.TextEncoding );

      using( SharpCompress.Archives.Zip.ZipArchive zip = SharpCompress.Archives.Zip.ZipArchive.Open( this.PathOf( "m.zip" ) ) )
      {
        SharpCompress.Archives.Zip.ZipArchiveEntry entry = zip.Entries.Single();

        Assert.Equal( "\u00e9t\u00e9.txt", entry.Key );
        // Crc32 is an int, and casting through uint compares its unsigned value with
        // SharpCompress's long Crc.
        Assert.Equal( ( long )( uint )file.Crc32, entry.Crc );
        Assert.Equal( file.CompressedSize, entry.CompressedSize );
        Assert.Equal( Data( 4000 ), Read( entry.OpenEntryStream() ) );
      }
    }
  }
}
