using System;
using System.Collections.Generic;
using System.IO;
using Xceed.FileSystem.Threading;

namespace Xceed.FileSystem
{
  /// <summary>
  /// Represents an abstract folder on a file system: it lists its items and hands out the files
  /// and folders it holds, whether or not they exist.
  /// </summary>
  public abstract class AbstractFolder : FileSystemItem
  {
    #region Properties

    public bool IsRoot
    {
      get
      {
        try
        {
          return this.DoIsRoot;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// The items of the folder; with recursive, those of its subfolders too, each folder before
    /// its items.
    /// </summary>
    public FileSystemItem[] GetItems( bool recursive )
    {
      try
      {
        List<FileSystemItem> items = new List<FileSystemItem>();

        foreach( FileSystemItem item in this.DoGetItems() )
        {
          items.Add( item );

          if( recursive && ( item is AbstractFolder ) )
            items.AddRange( ( ( AbstractFolder )item ).GetItems( true ) );
        }

        return items.ToArray();
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    /// <summary>
    /// The folder of that name or path, relative to this folder unless rooted.
    /// </summary>
    public AbstractFolder GetFolder( string folderName )
    {
      return ( AbstractFolder )this.GetItem( FileSystemEvents.Empty.CreateSession( this, null ), folderName, true );
    }

    /// <summary>
    /// The file of that name or path, relative to this folder unless rooted.
    /// </summary>
    public AbstractFile GetFile( string fileName )
    {
      return ( AbstractFile )this.GetItem( FileSystemEvents.Empty.CreateSession( this, null ), fileName, false );
    }

    /// <summary>
    /// Creates an empty file with a new random name in this folder.
    /// </summary>
    public AbstractFile CreateTempFile()
    {
      try
      {
        AbstractFile file;

        do
        {
          file = this.GetFile( System.IO.Path.GetRandomFileName() );
        }
        while( file.Exists );

        file.Create();
        return file;
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    /// <summary>
    /// Checks the name against this folder's invalid characters, and against an item of the other
    /// kind under that name. The session's PathException handler may correct the name and retry.
    /// </summary>
    private FileSystemItem GetItem( FileSystemEventsSession session, string name, bool isFolder )
    {
      if( name == null )
        throw new ArgumentNullException( "name" );

      try
      {
        string correctedName = name;
        bool retry;

        do
        {
          name = correctedName;
          retry = false;

          try
          {
            if( name.Trim().Length == 0 )
              throw new ArgumentException( "The name is empty or contains only whitespace.", "name" );

            int index = name.IndexOfAny( this.InvalidChars );

            if( index != -1 )
              throw new InvalidCharacterInPathException( name, index, this.InvalidChars, this );

            FileSystemItem item = isFolder ? ( FileSystemItem )this.DoGetFolder( name ) : this.DoGetFile( name );
            FileSystemItem other = isFolder ? ( FileSystemItem )this.DoGetFile( name ) : this.DoGetFolder( name );

            if( other.Exists )
            {
              if( isFolder )
                throw new ItemIsFileException( name, other );

              throw new ItemIsFolderException( name, other );
            }

            return item;
          }
          catch( Exception exception )
          {
            retry = ( session.OnPathException( exception, isFolder ? typeof( AbstractFolder ) : typeof( AbstractFile ), ref correctedName ) == ItemExceptionAction.Retry );

            if( !retry )
              throw;
          }
        }
        while( retry );

        return null;
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    #endregion Methods

    #region Overrides

    /// <summary>
    /// Forward lists the folder before its items, as a copy needs; backward lists the items first,
    /// as a move and a delete need. Each item is paired with the item of the same name in the
    /// destination folder.
    /// </summary>
    protected internal override void BuildList( FileSystemEventsSession session, FileSystemItem destination, bool forward, bool recursive, bool includeFolders, Filter[] filters )
    {
      AbstractFolder destinationFolder = destination as AbstractFolder;

      if( forward && includeFolders )
        session.OnNewItemToProcess( this, destination );

      session.OnScanningFolder( this );

      foreach( FileSystemItem item in this.DoGetItems() )
      {
        FileSystemItem itemDestination = destinationFolder;
        AbstractFolder folder = item as AbstractFolder;

        if( folder == null )
        {
          if( destinationFolder != null )
            itemDestination = destinationFolder.GetItem( session, item.Name, false );

          item.BuildList( session, itemDestination, forward, recursive, includeFolders, filters );
          continue;
        }

        if( destinationFolder != null )
          itemDestination = destinationFolder.GetItem( session, item.Name, true );

        if( recursive )
          folder.BuildList( session, itemDestination, forward, recursive, includeFolders, filters );
        else if( includeFolders )
          session.OnNewItemToProcess( folder, itemDestination );
      }

      if( !forward && includeFolders )
        session.OnNewItemToProcess( this, destination );
    }

    /// <summary>
    /// Creates the destination folder if it is missing, then gives it this folder's properties.
    /// </summary>
    protected override void DoCopyTo( FileSystemEventsSession session, FileSystemItem destination, bool replaceExistingFiles )
    {
      this.DoCopyFolderTo( session, destination, true );
    }

    /// <summary>
    /// Without applyProperties, only creates the destination folder: an inline copy lists a folder
    /// before its items, and creating them changes its dates, so ListCopyTo gives it its properties
    /// once they are in place.
    /// </summary>
    internal void DoCopyFolderTo( FileSystemEventsSession session, FileSystemItem destination, bool applyProperties )
    {
      AbstractFolder destinationFolder = ( AbstractFolder )destination;

      session.Events.BeginSubOperation();

      try
      {
        if( !destinationFolder.Exists )
          destinationFolder.Create( session.Events, session.UserData );

        if( applyProperties )
          this.ApplyPropertiesTo( session.Events, session.UserData, destinationFolder );
      }
      finally
      {
        session.Events.EndSubOperation();
      }
    }

    #endregion Overrides

    #region Abstract Members

    protected abstract bool DoIsRoot
    {
      get;
    }

    /// <summary>
    /// The files and folders directly in this folder.
    /// </summary>
    protected abstract FileSystemItem[] DoGetItems();

    /// <summary>
    /// The file of a checked name or path, relative to this folder unless rooted.
    /// </summary>
    protected abstract AbstractFile DoGetFile( string fileName );

    /// <summary>
    /// The folder of a checked name or path, relative to this folder unless rooted.
    /// </summary>
    protected abstract AbstractFolder DoGetFolder( string folderName );

    #endregion Abstract Members

    #region Private Type

    /// <summary>
    /// A folder's part of a threaded copy: the manager runs it inline, as it has no data.
    /// </summary>
    internal class FolderMultiThreadItem : FileSystemMultiThreadItem
    {
      public FolderMultiThreadItem( FileSystemEventsSession session, ItemPair itemPair, bool replaceExistingFiles )
        : base( session, itemPair, replaceExistingFiles )
      {
      }

      public override bool CanBeProcessed()
      {
        return false;
      }

      public override void Process( out Exception exception )
      {
        exception = null;
        ( ( AbstractFolder )this.ItemPairInternal.current ).DoCopyTo( this.SessionInternal, this.ItemPairInternal.target, this.ReplaceExistingFilesInternal );
      }

      public override void ProcessEnded( Exception exception )
      {
      }

      public override Stream OpenPhysicalDestination()
      {
        return null;
      }
    }

    #endregion Private Type
  }
}
