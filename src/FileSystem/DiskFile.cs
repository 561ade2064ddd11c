using System;
using System.IO;

namespace Xceed.FileSystem
{
  /// <summary>
  /// A file on a local or network disk, over System.IO.
  /// </summary>
  public class DiskFile : AbstractFile
  {
    public DiskFile( string fullPath )
    {
      if( fullPath == null )
        throw new ArgumentNullException( "fullPath" );

      // Paths are kept absolute, with no separator at the end, so IsSameAs compares them as text.
      m_fullName = DiskFolder.GetFullName( fullPath );
    }

    #region FileSystemItem Overrides

    protected override string DoName
    {
      get
      {
        return System.IO.Path.GetFileName( m_fullName );
      }
      set
      {
        string fullName = System.IO.Path.Combine( System.IO.Path.GetDirectoryName( m_fullName ), value );

        if( !File.Exists( m_fullName ) )
          throw new ItemDoesNotExistException( this );

        // File.Move fails on an existing file or folder of that name, so both are checked first.
        if( File.Exists( fullName ) || Directory.Exists( fullName ) )
          throw new ItemAlreadyExistsException( new DiskFile( fullName ) );

        File.Move( m_fullName, fullName );
        // The path changes only after the move succeeds; a failed move leaves this object on the
        // old file.
        m_fullName = fullName;
      }
    }

    protected override string DoFullName
    {
      get
      {
        return m_fullName;
      }
    }

    /// <summary>
    /// A file that does not exist yet reads as Normal: a copy reads its target's attributes
    /// before it creates it.
    /// </summary>
    protected override FileAttributes DoAttributes
    {
      get
      {
        if( !File.Exists( m_fullName ) )
          return FileAttributes.Normal;

        return File.GetAttributes( m_fullName );
      }
      set
      {
        File.SetAttributes( m_fullName, value );
      }
    }

    protected override DateTime DoCreationDateTime
    {
      get
      {
        return File.GetCreationTime( m_fullName );
      }
      set
      {
        File.SetCreationTime( m_fullName, value );
      }
    }

    protected override DateTime DoLastWriteDateTime
    {
      get
      {
        return File.GetLastWriteTime( m_fullName );
      }
      set
      {
        File.SetLastWriteTime( m_fullName, value );
      }
    }

    protected override DateTime DoLastAccessDateTime
    {
      get
      {
        return File.GetLastAccessTime( m_fullName );
      }
      set
      {
        File.SetLastAccessTime( m_fullName, value );
      }
    }

    protected override AbstractFolder DoParentFolder
    {
      get
      {
        // The parent of a file's path is never null, as a file path is never a root.
        return new DiskFolder( System.IO.Path.GetDirectoryName( m_fullName ) );
      }
    }

    protected override AbstractFolder DoRootFolder
    {
      get
      {
        return new DiskFolder( System.IO.Path.GetPathRoot( m_fullName ) );
      }
    }

    protected override bool DoExists
    {
      get
      {
        return File.Exists( m_fullName );
      }
    }

    protected override void DoRefresh( FileSystemEventsSession session )
    {
      // Nothing is cached: every member reads the disk.
    }

    protected internal override void DoCreate( FileSystemEventsSession session )
    {
      if( File.Exists( m_fullName ) )
        throw new ItemAlreadyExistsException( this );

      // CreateNew also fails if the file appears after the check; the stream is closed at once,
      // leaving an empty file.
      new FileStream( m_fullName, FileMode.CreateNew ).Close();
    }

    /// <summary>
    /// The read-only attribute is cleared first, so that a move can delete a read-only source.
    /// </summary>
    protected internal override void DoDelete( FileSystemEventsSession session )
    {
      if( !File.Exists( m_fullName ) )
        throw new ItemDoesNotExistException( this );

      File.SetAttributes( m_fullName, FileAttributes.Normal );
      File.Delete( m_fullName );
    }

    public override bool IsSameAs( FileSystemItem target )
    {
      // Only another DiskFile matches; a DiskFolder with the same path does not.
      return ( target is DiskFile ) && DiskFolder.IsSamePath( m_fullName, target.FullName );
    }

    protected override bool IsPathRooted( string path )
    {
      return System.IO.Path.IsPathRooted( path );
    }

    #endregion FileSystemItem Overrides

    #region AbstractFile Overrides

    protected override long DoSize
    {
      get
      {
        if( !File.Exists( m_fullName ) )
          throw new ItemDoesNotExistException( this );

        // Checked first so a missing file raises ItemDoesNotExistException, not the System.IO
        // error of FileInfo.Length.
        return new FileInfo( m_fullName ).Length;
      }
    }

    protected override Stream DoOpenRead( FileSystemEventsSession session, FileShare share, FileOptions fileOptions )
    {
      if( !File.Exists( m_fullName ) )
        throw new ItemDoesNotExistException( this );

      return new FileStream( m_fullName, FileMode.Open, FileAccess.Read, share, DiskFile.FileStreamBufferSize, fileOptions );
    }

    /// <summary>
    /// Overwrite empties the file; otherwise its data stays and writing starts at its beginning.
    /// </summary>
    protected override Stream DoOpenWrite( FileSystemEventsSession session, bool overwrite, FileShare share, FileOptions fileOptions )
    {
      if( !File.Exists( m_fullName ) )
        throw new ItemDoesNotExistException( this );

      return new FileStream( m_fullName, overwrite ? FileMode.Truncate : FileMode.Open, FileAccess.Write, share, DiskFile.FileStreamBufferSize, fileOptions );
    }

    #endregion AbstractFile Overrides

    private const int FileStreamBufferSize = 4096;

    private string m_fullName;
  }
}
