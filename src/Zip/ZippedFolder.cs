using System;
using System.Collections.Generic;
using System.IO;

using Xceed.FileSystem;
using Xceed.Utils.Storage;

using Path = Xceed.Utils.Paths.Path;

namespace Xceed.Zip
{
  /// <summary>
  /// A folder in a zip file: the folder counterpart of ZippedFile, and the base of ZipArchive (the
  /// root folder). Full names start and end with the separator, as in "\a\b\".
  /// </summary>
  public class ZippedFolder : AbstractFolder
  {
    /// <summary>
    /// Uses empty events and no user data.
    /// </summary>
    public ZippedFolder( AbstractFile zipFile, string folderName )
      : this( FileSystemEvents.Empty, null, zipFile, folderName )
    { }

    public ZippedFolder( FileSystemEvents events, object userData, AbstractFile zipFile, string folderName )
    {
      Licenser.VerifyLicense();

      if( events == null )
        throw new ArgumentNullException( "events" );

      if( zipFile == null )
        throw new ArgumentNullException( "zipFile" );

      if( folderName == null )
        throw new ArgumentNullException( "folderName" );

      // The session is created before the handler so that handler failures can be reported through
      // it.
      FileSystemEventsSession session = events.CreateSession( this, userData );

      try
      {
        m_zipHandler = ZipHandler.GetZipHandler( session, zipFile );
      }
      catch( Exception exception )
      {
        // PrepareException may return null, and then the original exception is rethrown with its
        // stack.
        exception = ZipHandler.PrepareException( exception, this, zipFile );

        if( exception != null )
          throw exception;

        throw;
      }

      // correctedPath holds the name that the path-exception handler may replace. Each retry
      // starts again from it.
      string correctedPath = folderName;
      bool retry;

      // As for ZippedFile, the session's path-exception handler may correct the name and retry.
      do
      {
        retry = false;
        folderName = correctedPath;

        try
        {
          int index = folderName.IndexOfAny( this.InvalidChars );

          if( index != -1 )
          {
            Exception exception = new InvalidCharacterInPathException( folderName, index, this.InvalidChars, this );
            // This throws, and the catch below gives the session a chance to correct the name.
            Xceed.Utils.Exceptions.ThrowException.ThrowArgumentException( "The folder name contains invalid characters.", "folderName", exception );
          }

          // Trailing whitespace is trimmed before normalizing, so "a/b " gives "\a\b\".
          folderName = ZippedFolder.ToFullName( folderName.TrimEnd() );
        }
        catch( Exception exception )
        {
          retry = ( session.OnPathException( exception, GetType(), ref correctedPath ) == ItemExceptionAction.Retry );

          if( !retry )
            throw;
        }
      }
      while( retry );

      m_fullName = folderName;
    }

    /// <summary>
    /// fullName is stored as given, so callers must pass an already normalized full name such as
    /// "\a\b\".
    /// </summary>
    internal ZippedFolder( ZipHandler handler, string fullName )
    {
      if( handler == null )
        throw new ArgumentNullException( "handler" );

      if( fullName == null )
        throw new ArgumentNullException( "fullName" );

      // Goes through GetZipHandler like the public constructors. The finalizer hands m_zipHandler
      // to RemoveZipHandler.
      m_zipHandler = ZipHandler.GetZipHandler( handler );
      m_fullName = fullName;
    }

    /// <summary>
    /// The finalizer gives the handler back to ZipHandler's registry, as ZippedFile's does.
    /// </summary>
    ~ZippedFolder()
    {
      // m_zipHandler is null when the constructor threw before assigning it.
      if( m_zipHandler != null )
        ZipHandler.RemoveZipHandler( m_zipHandler );
    }

    public virtual string Comment
    {
      get
      {
        try
        {
          using( ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken( m_fullName ) )
            return itemToken.ItemHandler.FileComment;
        }
        catch( Exception exception )
        {
          exception = this.PrepareException( exception );

          if( exception != null )
            throw exception;

          throw;
        }
      }
      set
      {
        try
        {
          using( ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken( m_fullName ) )
            itemToken.ItemHandler.FileComment = value;
        }
        catch( Exception exception )
        {
          exception = this.PrepareException( exception );

          if( exception != null )
            throw exception;

          throw;
        }
      }
    }

    public override AbstractFile HostFile
    {
      get { return m_zipHandler.LastZipFile; }
    }

    protected override char[] InvalidChars
    {
      get { return ZipHandler.InvalidChars; }
    }

    #region FileSystemItem Overrides

    protected override string DoName
    {
      get
      {
        // The trailing separator is trimmed first, so "\a\b\" gives "b" and the root "\" gives an
        // empty name.
        return Path.GetFileNameSimple( m_fullName.TrimEnd( Path.DirectorySeparatorChar ) );
      }
      set
      {
        try
        {
          using( ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken( m_fullName ) )
          {
            // The new full name is the parent's full name, then value, then a separator. value is
            // not checked for invalid characters here.
            itemToken.ItemHandler.RenameTo( itemToken.ItemHandler.ParentFullName + value + Path.DirectorySeparatorString );
            // m_fullName is taken back from the handler so that it matches the stored name.
            m_fullName = itemToken.ItemHandler.FullName;
          }
        }
        catch( Exception exception )
        {
          exception = this.PrepareException( exception );

          if( exception != null )
            throw exception;

          throw;
        }
      }
    }

    protected override string DoFullName
    {
      get { return m_fullName; }
    }

    protected override FileAttributes DoAttributes
    {
      get
      {
        using( ZipItemHandlerToken itemToken = this.GetItemToken() )
          return itemToken.ItemHandler.FileAttributes;
      }
      set
      {
        using( ZipItemHandlerToken itemToken = this.GetItemToken() )
          itemToken.ItemHandler.FileAttributes = value;
      }
    }

    protected override DateTime DoCreationDateTime
    {
      get
      {
        using( ZipItemHandlerToken itemToken = this.GetItemToken() )
          return itemToken.ItemHandler.CreationDateTime;
      }
      set
      {
        using( ZipItemHandlerToken itemToken = this.GetItemToken() )
          itemToken.ItemHandler.CreationDateTime = value;
      }
    }

    protected override DateTime DoLastWriteDateTime
    {
      get
      {
        using( ZipItemHandlerToken itemToken = this.GetItemToken() )
          return itemToken.ItemHandler.LastModifiedDateTime;
      }
      set
      {
        using( ZipItemHandlerToken itemToken = this.GetItemToken() )
          itemToken.ItemHandler.LastModifiedDateTime = value;
      }
    }

    protected override DateTime DoLastAccessDateTime
    {
      get
      {
        using( ZipItemHandlerToken itemToken = this.GetItemToken() )
          return itemToken.ItemHandler.LastAccessDateTime;
      }
      set
      {
        using( ZipItemHandlerToken itemToken = this.GetItemToken() )
          itemToken.ItemHandler.LastAccessDateTime = value;
      }
    }

    protected override AbstractFolder DoParentFolder
    {
      get
      {
        string parentFullName = StorageItemHandler.GetParentFullName( m_fullName );

        // A parent full name of length 1 is the root "\", which is wrapped as a ZipArchive.
        if( parentFullName.Length == 1 )
          return new ZipArchive( m_zipHandler );

        return new ZippedFolder( m_zipHandler, parentFullName );
      }
    }

    protected override AbstractFolder DoRootFolder
    {
      get { return new ZipArchive( m_zipHandler ); }
    }

    protected override bool DoExists
    {
      get
      {
        using( ZipItemHandlerToken itemToken = this.GetItemToken() )
          return itemToken.ItemHandler.Exists;
      }
    }

    protected override void DoRefresh( FileSystemEventsSession session )
    {
      m_zipHandler.Refresh( session );
    }

    protected internal override void DoCreate( FileSystemEventsSession session )
    {
      using( ZipItemHandlerToken itemToken = this.GetItemToken() )
      {
        if( itemToken.ItemHandler.Exists )
          throw new ItemAlreadyExistsException( this );

        // Existence is checked before the parent folder, so an existing item gives
        // ItemAlreadyExistsException even when its parent is missing.
        if( !this.ParentFolder.Exists )
          throw new FileSystemInternalException( "An unexpected attempt was made to create an item in a folder that does not exist.", this );

        itemToken.ItemHandler.Create();
      }
    }

    protected internal override void DoDelete( FileSystemEventsSession session )
    {
      using( ZipItemHandlerToken itemToken = this.GetItemToken() )
      {
        if( !itemToken.ItemHandler.Exists )
          throw new ItemDoesNotExistException( this );

        itemToken.ItemHandler.Delete();
      }
    }

    /// <summary>
    /// Future dates are valid in zip archives.
    /// </summary>
    protected override void EnsureDateIsValid( DateTime value )
    {
    }

    public override bool IsSameAs( FileSystemItem target )
    {
      ZippedFolder folder = target as ZippedFolder;

      // Both the handler instance and the full name must match. The name comparison is ordinal and
      // case-sensitive.
      return ( folder != null ) && ( m_zipHandler == folder.m_zipHandler ) && ( m_fullName == folder.m_fullName );
    }

    protected override bool IsPathRooted( string path )
    {
      // Names inside the archive are never treated as rooted paths.
      return false;
    }

    protected override void OnSessionCreatedDestination( FileSystemEventsSession session, FileSystemItem sourceItem )
    {
      m_zipHandler.OnSessionCreatedDestination( session, sourceItem, this, m_zipHandler.DefaultCompressionMethod );
    }

    #endregion FileSystemItem Overrides

    #region AbstractFolder Overrides

    protected override bool DoIsRoot
    {
      // Only the root "\" has a full name of length 1.
      get { return ( m_fullName.Length == 1 ); }
    }

    protected override FileSystemItem[] DoGetItems()
    {
      List<StorageItemHandler> childItems = new List<StorageItemHandler>();

      using( ZipItemHandlerToken itemToken = this.GetItemToken() )
        itemToken.ItemHandler.GetChildItems( childItems, true );

      FileSystemItem[] items = new FileSystemItem[ childItems.Count ];

      for( int i = 0; i < items.Length; i++ )
      {
        // Every child shares this folder's handler.
        if( childItems[ i ].IsFolder )
          items[ i ] = new ZippedFolder( m_zipHandler, childItems[ i ].FullName );
        else
          items[ i ] = new ZippedFile( m_zipHandler, childItems[ i ].FullName );
      }

      return items;
    }

    protected override AbstractFile DoGetFile( string fileName )
    {
      // File full names have no trailing separator, so "\a\" plus "f" gives "\a\f".
      return new ZippedFile( m_zipHandler, ZippedFolder.ToFullName( m_fullName + fileName ).TrimEnd( Path.DirectorySeparatorChar ) );
    }

    protected override AbstractFolder DoGetFolder( string folderName )
    {
      // Folder full names end with the separator, so "\a\" plus "b" gives "\a\b\".
      return new ZippedFolder( m_zipHandler, ZippedFolder.ToFullName( m_fullName + folderName ) );
    }

    #endregion AbstractFolder Overrides

    #region Private Methods

    /// <summary>
    /// "a/b" and "\a\b\" both give "\a\b\".
    /// </summary>
    private static string ToFullName( string name )
    {
      // "/" becomes "\" and separators are trimmed from both ends. A name that is empty or only
      // separators gives the root "\".
      name = name.Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar ).Trim( Path.DirectorySeparatorChar );

      if( name.Length == 0 )
        return Path.DirectorySeparatorString;

      return Path.DirectorySeparatorString + name + Path.DirectorySeparatorString;
    }

    private ZipItemHandlerToken GetItemToken()
    {
      return m_zipHandler.GetItemToken( m_fullName );
    }

    private Exception PrepareException( Exception exception )
    {
      return ZipHandler.PrepareException( exception, this, m_zipHandler.LastZipFile );
    }

    #endregion Private Methods

    internal ZipHandler m_zipHandler;
    private string m_fullName = string.Empty;
  }
}
