using System;
using System.IO;

namespace Xceed.FileSystem
{
  /// <summary>
  /// A folder on a local or network disk, over System.IO.
  /// </summary>
  public class DiskFolder : AbstractFolder
  {
    public DiskFolder( string fullPath )
    {
      if( fullPath == null )
        throw new ArgumentNullException( "fullPath" );

      m_fullName = DiskFolder.GetFullName( fullPath );
    }

    #region Internal Static Methods

    /// <summary>
    /// The absolute form of a path, with no separator at its end unless it is a root.
    /// </summary>
    internal static string GetFullName( string path )
    {
      // A relative path is resolved against the current directory.
      string fullName = System.IO.Path.GetFullPath( path );

      // "C:\Data\" becomes "C:\Data", but "C:\" keeps its separator, since "C:" names the drive's
      // current directory, not its root.
      if( fullName.Length > System.IO.Path.GetPathRoot( fullName ).Length )
        fullName = fullName.TrimEnd( System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar );

      return fullName;
    }

    internal static bool IsSamePath( string path, string otherPath )
    {
      // Windows paths ignore case; Unix paths do not.
      StringComparison comparison = ( System.IO.Path.DirectorySeparatorChar == '\\' ) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

      // Paths are compared as text, so two different names of one folder do not match.
      return string.Equals( path, otherPath, comparison );
    }

    #endregion Internal Static Methods

    #region FileSystemItem Overrides

    protected override string DoName
    {
      get
      {
        if( this.IsRoot )
          return m_fullName;

        return System.IO.Path.GetFileName( m_fullName );
      }
      set
      {
        string fullName = System.IO.Path.Combine( System.IO.Path.GetDirectoryName( m_fullName ), value );

        if( !Directory.Exists( m_fullName ) )
          throw new ItemDoesNotExistException( this );

        if( File.Exists( fullName ) || Directory.Exists( fullName ) )
          throw new ItemAlreadyExistsException( new DiskFolder( fullName ) );

        Directory.Move( m_fullName, fullName );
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

    protected override FileAttributes DoAttributes
    {
      get
      {
        if( !Directory.Exists( m_fullName ) )
          return FileAttributes.Directory;

        // File.GetAttributes also reads folders.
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
        return Directory.GetCreationTime( m_fullName );
      }
      set
      {
        Directory.SetCreationTime( m_fullName, value );
      }
    }

    protected override DateTime DoLastWriteDateTime
    {
      get
      {
        return Directory.GetLastWriteTime( m_fullName );
      }
      set
      {
        Directory.SetLastWriteTime( m_fullName, value );
      }
    }

    protected override DateTime DoLastAccessDateTime
    {
      get
      {
        return Directory.GetLastAccessTime( m_fullName );
      }
      set
      {
        Directory.SetLastAccessTime( m_fullName, value );
      }
    }

    protected override AbstractFolder DoParentFolder
    {
      get
      {
        // For a root, GetDirectoryName returns null and the constructor throws
        // ArgumentNullException.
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
        return Directory.Exists( m_fullName );
      }
    }

    protected override void DoRefresh( FileSystemEventsSession session )
    {
      // Nothing is cached: every member reads the disk.
    }

    protected internal override void DoCreate( FileSystemEventsSession session )
    {
      if( Directory.Exists( m_fullName ) )
        throw new ItemAlreadyExistsException( this );

      Directory.CreateDirectory( m_fullName );
    }

    /// <summary>
    /// Deletes the folder alone; Delete has removed its items before.
    /// </summary>
    protected internal override void DoDelete( FileSystemEventsSession session )
    {
      // Not recursive: Directory.Delete throws if any item is left in the folder.
      Directory.Delete( m_fullName, false );
    }

    public override bool IsSameAs( FileSystemItem target )
    {
      return ( target is DiskFolder ) && DiskFolder.IsSamePath( m_fullName, target.FullName );
    }

    protected override bool IsPathRooted( string path )
    {
      return System.IO.Path.IsPathRooted( path );
    }

    #endregion FileSystemItem Overrides

    #region AbstractFolder Overrides

    protected override bool DoIsRoot
    {
      get
      {
        // GetFullName keeps paths absolute, so GetDirectoryName returns null only for a root.
        return ( System.IO.Path.GetDirectoryName( m_fullName ) == null );
      }
    }

    protected override FileSystemItem[] DoGetItems()
    {
      if( !Directory.Exists( m_fullName ) )
        throw new ItemDoesNotExistException( this );

      string[] folderNames = Directory.GetDirectories( m_fullName );
      string[] fileNames = Directory.GetFiles( m_fullName );
      // Folders come first, then files; each group is in the order System.IO returns it, which is
      // not sorted.
      FileSystemItem[] items = new FileSystemItem[ folderNames.Length + fileNames.Length ];

      for( int i = 0; i < folderNames.Length; i++ )
        items[ i ] = new DiskFolder( folderNames[ i ] );

      for( int i = 0; i < fileNames.Length; i++ )
        items[ folderNames.Length + i ] = new DiskFile( fileNames[ i ] );

      return items;
    }

    protected override AbstractFile DoGetFile( string fileName )
    {
      // Path.Combine returns a rooted name as it stands, without this folder's path.
      return new DiskFile( System.IO.Path.Combine( m_fullName, fileName ) );
    }

    protected override AbstractFolder DoGetFolder( string folderName )
    {
      return new DiskFolder( System.IO.Path.Combine( m_fullName, folderName ) );
    }

    #endregion AbstractFolder Overrides

    private string m_fullName;
  }
}
