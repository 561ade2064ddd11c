using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xceed.FileSystem;
using Xunit;

namespace Xceed.Tests
{
  /// <summary>
  /// Tests in one xUnit collection never run in parallel with each other.
  /// </summary>
  [Collection( "Licence" )]
  public class FileSystemTests : IDisposable
  {
    private readonly DiskFolder m_root;

    public FileSystemTests()
    {
      LicenseGate.Open();
      // xUnit builds a new instance for each test, so every test gets its own random folder under
      // the temp path.
      m_root = new DiskFolder( System.IO.Path.Combine( System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() ) );
      m_root.Create();
    }

    public void Dispose()
    {
      // Directory.Delete fails on read-only files, and some tests leave files read-only.
      foreach( string file in Directory.GetFiles( m_root.FullName, "*", SearchOption.AllDirectories ) )
        File.SetAttributes( file, FileAttributes.Normal );

      Directory.Delete( m_root.FullName, true );
    }

    private static AbstractFile Write( AbstractFolder folder, string name, int size )
    {
      AbstractFile file = folder.GetFile( name );
      byte[] data = new byte[ size ];
      // Seeding with the size makes equal sizes give equal bytes.
      new Random( size ).NextBytes( data );

      // CreateWrite creates missing parent folders ("sub/a.txt") but throws if the file exists, so
      // Write is only used for new names.
      using( Stream stream = file.CreateWrite() )
        stream.Write( data, 0, size );

      return file;
    }

    private static byte[] Read( AbstractFile file )
    {
      using( Stream stream = file.OpenRead() )
      using( MemoryStream memory = new MemoryStream() )
      {
        stream.CopyTo( memory );
        return memory.ToArray();
      }
    }

    [Fact]
    public void IdentityMetadataAndRename()
    {
      AbstractFile file = Write( m_root, "a.txt", 10 );

      Assert.Equal( System.IO.Path.Combine( m_root.FullName, "a.txt" ), file.FullName );
      Assert.True( file.ParentFolder.IsSameAs( m_root ) );
      Assert.True( file.RootFolder.IsRoot );
      Assert.Null( file.RootFolder.ParentFolder );
      Assert.True( file.Exists && !m_root.GetFile( "b.txt" ).Exists );
      Assert.True( m_root.GetItems( false ).Length == 1 );

      DateTime date = new DateTime( 2001, 2, 3, 4, 5, 6 );
      file.LastWriteDateTime = date;
      file.Refresh();
      Assert.Equal( date, file.LastWriteDateTime );

      file.Attributes = FileAttributes.ReadOnly;
      // A read-only file refuses a date change. The attribute is cleared again so the rename below
      // can proceed.
      Assert.Throws<ItemIsReadOnlyException>( () => file.LastWriteDateTime = DateTime.Now );
      file.Attributes = FileAttributes.Normal;

      file.Name = "b.txt";
      Assert.Equal( "b.txt", file.Name );
      Assert.True( file.Exists && !m_root.GetFile( "a.txt" ).Exists );
      Assert.Throws<ItemDoesNotExistException>( () => m_root.GetFile( "a.txt" ).Name = "c.txt" );
      Assert.Throws<ItemDoesNotExistException>( () => m_root.GetFolder( "none" ).Name = "other" );

      // A name may hold neither a nul character nor a path separator.
      Assert.Throws<ArgumentException>( () => file.Name = "c\0.txt" );
      Assert.Throws<ArgumentException>( () => file.Name = "d/c.txt" );
      Assert.Throws<ItemIsRootFolderException>( () => m_root.RootFolder.Name = "x" );
    }

    [Fact]
    public void RenameRetriesSkipsOrThrowsAsTheHandlerAnswers()
    {
      AbstractFile file = Write( m_root, "a.txt", 10 );
      AbstractFile blocker = Write( m_root, "b.txt", 10 );
      FileSystemEvents events = new FileSystemEvents();
      int calls = 0;

      // The handler removes the file in the way and asks for a retry. One call means the retry
      // succeeded.
      events.ItemException += ( sender, e ) =>
      {
        calls++;
        blocker.Delete();
        e.Action = ItemExceptionAction.Retry;
      };

      // Renaming onto an existing file fails; the handler removes it and retries.
      file.SetName( events, null, "b.txt" );
      Assert.Equal( 1, calls );
      Assert.Equal( "b.txt", file.Name );

      Write( m_root, "c.txt", 10 );
      FileSystemEvents skip = new FileSystemEvents();
      // Ignore leaves the name unchanged and throws nothing.
      skip.ItemException += ( sender, e ) => e.Action = ItemExceptionAction.Ignore;
      file.SetName( skip, null, "c.txt" );
      Assert.Equal( "b.txt", file.Name );

      // A handler that sets no action lets the exception through.
      Assert.Throws<ItemAlreadyExistsException>( () => file.SetName( new FileSystemEvents(), null, "c.txt" ) );
      m_root.GetFolder( "d" ).Create();
      Assert.Throws<ItemAlreadyExistsException>( () => m_root.GetFolder( "d" ).Name = "c.txt" );
    }

    [Fact]
    public void CreateBuildsMissingParentsAndCreateTempFileMakesAnEmptyFile()
    {
      AbstractFolder folder = m_root.GetFolder( "a/b/c" );
      folder.Create();
      Assert.True( Directory.Exists( System.IO.Path.Combine( m_root.FullName, "a", "b", "c" ) ) );

      AbstractFile file = m_root.GetFile( "d/e/f.txt" );
      file.Create();
      Assert.True( file.Exists && file.Size == 0 );
      Assert.Throws<ItemAlreadyExistsException>( () => file.Create() );

      AbstractFile temp = folder.CreateTempFile();
      Assert.True( temp.Exists && temp.ParentFolder.IsSameAs( folder ) );
    }

    [Fact]
    public void DeleteRemovesTheTreeAndSkipsAFolderLeftNonEmpty()
    {
      AbstractFolder tree = m_root.GetFolder( "tree" );
      Write( tree, "sub/a.txt", 10 );
      Write( tree, "sub/keep.txt", 10 );
      Write( tree, "b.txt", 10 ).Attributes = FileAttributes.ReadOnly;

      FileSystemEvents events = new FileSystemEvents();
      // The second argument to Delete comes back as UserData. Sparing keep.txt leaves "sub" and
      // "tree" non-empty; they are kept without an error.
      events.AddingItemToProcess += ( sender, e ) => e.Excluded = ( e.CurrentItem.Name == ( string )e.UserData );
      tree.Delete( events, "keep.txt" );

      FileSystemItem[] left = m_root.GetItems( true );
      // GetItems( true ) lists a folder before its contents.
      Assert.Equal( new[] { "tree", "sub", "keep.txt" }, Array.ConvertAll( left, item => item.Name ) );

      tree.Delete();
      Assert.False( tree.Exists );
      Assert.Throws<ItemDoesNotExistException>( () => tree.Delete() );
      Assert.Throws<ItemIsRootFolderException>( () => m_root.RootFolder.Delete() );
    }

    [Fact]
    public void CopyFolderReportsItemsBytesScanningAndProperties()
    {
      AbstractFolder source = m_root.GetFolder( "src" );
      Write( source, "a.bin", 150000 ).LastWriteDateTime = new DateTime( 2001, 2, 3 );
      Write( source, "sub/b.bin", 5 );
      m_root.GetFolder( "src/empty" ).Create();
      source.LastWriteDateTime = new DateTime( 2002, 3, 4 );
      AbstractFolder destination = m_root.GetFolder( "dst" );

      FileSystemEvents events = new FileSystemEvents();
      List<string> log = new List<string>();
      ByteProgressionEventArgs bytes = null;
      events.ScanningFolder += ( sender, e ) => log.Add( "scan " + e.CurrentItem.Name );
      events.AddingItemToProcess += ( sender, e ) => log.Add( "add " + e.CurrentItem.Name );
      events.ItemCompletion += ( sender, e ) => log.Add( "done " + e.CurrentItem.Name );
      events.PropertiesAppliedToItem += ( sender, e ) => log.Add( "properties " + e.TargetItem.Name + " " + e.UserData );
      events.ByteProgression += ( sender, e ) => bytes = e;

      // Copying a folder into a folder nests it: the copy is dst/src. "data" comes back as
      // UserData in the events.
      FileSystemItem copy = source.CopyTo( events, "data", destination, false );

      Assert.True( copy.IsSameAs( destination.GetFolder( "src" ) ) );
      Assert.Equal( Read( source.GetFile( "a.bin" ) ), Read( destination.GetFile( "src/a.bin" ) ) );
      Assert.Equal( 5, destination.GetFile( "src/sub/b.bin" ).Size );
      Assert.True( destination.GetFolder( "src/empty" ).Exists );
      Assert.Equal( new DateTime( 2001, 2, 3 ), destination.GetFile( "src/a.bin" ).LastWriteDateTime );
      Assert.Equal( new DateTime( 2002, 3, 4 ), destination.GetFolder( "src" ).LastWriteDateTime );
      // 150000 + 5 bytes, counted once across all files.
      Assert.Equal( 150005, bytes.AllFilesBytes.Total );
      Assert.Equal( 100, bytes.AllFilesBytes.Percent );
      // Scanned: src, sub and empty. Added and completed: src, a.bin, sub, b.bin and empty.
      Assert.Equal( 3, log.FindAll( line => line.StartsWith( "scan" ) ).Count );
      Assert.Equal( 5, log.FindAll( line => line.StartsWith( "add" ) ).Count );
      Assert.Equal( 5, log.FindAll( line => line.StartsWith( "done" ) ).Count );
      Assert.Contains( "properties a.bin data", log );
      Assert.Contains( "properties empty data", log );
    }

    [Fact]
    public void CopyOntoAnExistingFileRetriesSkipsOrThrows()
    {
      AbstractFile source = Write( m_root, "a.bin", 100 );
      AbstractFolder destination = m_root.GetFolder( "dst" );
      AbstractFile existing = Write( destination, "a.bin", 3 );

      // Without overwrite, copying into the folder or straight onto the file both refuse an
      // existing file.
      Assert.Throws<ItemAlreadyExistsException>( () => source.CopyTo( destination, false ) );
      Assert.Throws<ItemAlreadyExistsException>( () => source.CopyTo( existing, false ) );

      FileSystemEvents skip = new FileSystemEvents();
      skip.ItemException += ( sender, e ) => e.Action = ItemExceptionAction.Ignore;
      source.CopyTo( skip, null, destination, false );
      Assert.Equal( 3, existing.Size );

      FileSystemEvents retry = new FileSystemEvents();
      retry.ItemException += ( sender, e ) =>
      {
        Assert.IsType<ItemAlreadyExistsException>( e.Exception );
        existing.Delete();
        e.Action = ItemExceptionAction.Retry;
      };
      source.CopyTo( retry, null, destination, false );
      Assert.Equal( 100, existing.Size );

      Write( m_root, "b.bin", 7 ).CopyTo( existing, true );
      Assert.Equal( 7, existing.Size );
    }

    [Fact]
    public void ByteTotalsReachTheTotalAfterARetry()
    {
      AbstractFile source = Write( m_root, "a.bin", 300000 );
      AbstractFile target = m_root.GetFile( "b.bin" );
      FileSystemEvents events = new FileSystemEvents();
      ByteProgressionEventArgs bytes = null;
      int retries = 0;

      events.ByteProgression += ( sender, e ) =>
      {
        bytes = e;
        // Processed must never pass Total, even while the failed try is rolled back.
        Assert.True( e.CurrentFileBytes.Processed <= e.CurrentFileBytes.Total );

        // Throws once, after some bytes have been counted, to force a retry partway through the
        // file.
        if( ( retries == 0 ) && ( e.CurrentFileBytes.Processed > 0 ) )
          throw new IOException( "fails once" );
      };
      // The first failure asks for a retry and any later one aborts. retries of 1 proves the retry
      // succeeded.
      events.ItemException += ( sender, e ) => e.Action = ( retries++ == 0 ) ? ItemExceptionAction.Retry : ItemExceptionAction.Abort;

      // The target is new: the failed try deletes what it wrote, so the retry can create it again.
      source.CopyTo( events, null, target, false );

      Assert.Equal( 1, retries );
      // The totals end at the file size, not at the size plus what the failed try counted.
      Assert.Equal( 300000, bytes.AllFilesBytes.Total );
      Assert.Equal( 300000, bytes.AllFilesBytes.Processed );
      Assert.Equal( 300000, bytes.CurrentFileBytes.Processed );
      Assert.Equal( Read( source ), Read( target ) );
    }

    [Fact]
    public void MoveFilesAndFolders()
    {
      AbstractFolder source = m_root.GetFolder( "src" );
      Write( source, "a.bin", 10 ).Attributes = FileAttributes.ReadOnly;
      Write( source, "sub/b.bin", 20 );
      AbstractFolder destination = m_root.GetFolder( "dst" );

      FileSystemItem moved = source.MoveTo( destination, false );

      Assert.False( source.Exists );
      Assert.True( moved.IsSameAs( destination.GetFolder( "src" ) ) );
      Assert.Equal( 20, destination.GetFile( "src/sub/b.bin" ).Size );
      AbstractFile file = destination.GetFile( "src/a.bin" );
      // The read-only attribute survives the move.
      Assert.Equal( FileAttributes.ReadOnly, file.Attributes & FileAttributes.ReadOnly );

      AbstractFile target = m_root.GetFile( "c.bin" );
      Assert.True( ( ( AbstractFile )file.MoveTo( target, false ) ).IsSameAs( target ) );
      Assert.False( file.Exists );
      Assert.Equal( 10, target.Size );
    }

    [Fact]
    public void StreamsOpenCreateAndOverwrite()
    {
      AbstractFile file = m_root.GetFile( "new/folder/a.bin" );

      using( Stream stream = file.CreateWrite( new FileSystemEvents(), null, FileShare.Read, FileOptions.None ) )
        stream.Write( new byte[] { 1, 2, 3, 4 }, 0, 4 );

      Assert.Equal( 4, file.Size );
      Assert.Throws<ItemAlreadyExistsException>( () => file.CreateWrite() );

      // OpenWrite( false ) writes over the start without truncating, giving { 9, 2, 3, 4 }.
      // OpenWrite( true ) truncates.
      using( Stream stream = file.OpenWrite( false ) )
        stream.WriteByte( 9 );

      Assert.Equal( new byte[] { 9, 2, 3, 4 }, Read( file ) );

      using( Stream stream = file.OpenWrite( true, FileShare.None ) )
        stream.WriteByte( 7 );

      Assert.Equal( new byte[] { 7 }, Read( file ) );
      Assert.Throws<ItemDoesNotExistException>( () => m_root.GetFile( "none.bin" ).OpenWrite( true ) );
      Assert.Throws<ItemDoesNotExistException>( () => m_root.GetFile( "none.bin" ).OpenRead() );
    }

    [Fact]
    public void StagedCopyDeletesTheFileItCreatedWhenItFails()
    {
      AbstractFile source = Write( m_root, "a.bin", 70000 );
      AbstractFile target = m_root.GetFile( "b.bin" );
      FileSystemEventsSession session = new FileSystemEvents().CreateSession( source, null );
      Stream sourceStream, destinationStream;
      AbstractFile destinationFile;
      bool created;
      byte[] buffer;
      int offset, size;
      Exception exception;

      // The three copy stages are called directly. The caller closes both streams between the loop
      // and the completion.
      source.DoCopyToSetup( session, target, false, null, out sourceStream, out destinationFile, out destinationStream, out created, out buffer, out offset, out size );
      source.DoCopyToLoop( session, target, false, sourceStream, destinationFile, destinationStream, created, buffer, offset, size, null, false, out exception, null );
      sourceStream.Close();
      destinationStream.Close();
      source.DoCopyToComplete( session, target, false, destinationFile, created, true, exception );
      Assert.Equal( Read( source ), Read( target ) );

      AbstractFile other = m_root.GetFile( "c.bin" );
      source.DoCopyToSetup( session, other, false, null, out sourceStream, out destinationFile, out destinationStream, out created, out buffer, out offset, out size );
      sourceStream.Close();
      destinationStream.Close();
      Assert.True( created && other.Exists );
      // Completing with false for a file that this setup created deletes it.
      source.DoCopyToComplete( session, other, false, destinationFile, created, false, null );
      Assert.False( other.Exists );
    }

    [Fact]
    public void PathErrors()
    {
      Write( m_root, "file", 1 );
      m_root.GetFolder( "folder" ).Create();

      InvalidCharacterInPathException invalid = Assert.Throws<InvalidCharacterInPathException>( () => m_root.GetFile( "a\0b" ) );
      // The index of the offending character: 1 in "a\0b".
      Assert.Equal( 1, invalid.InvalidCharIndex );
      // The message names the full path of the item found.
      Assert.Contains( m_root.GetFile( "file" ).FullName, Assert.Throws<ItemIsFileException>( () => m_root.GetFolder( "file" ) ).Message );
      Assert.Throws<ItemIsFolderException>( () => m_root.GetFile( "folder" ) );
    }
  }
}
