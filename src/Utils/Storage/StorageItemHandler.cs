/*
 * Tracks one file or folder item of a storage-backed file system: whether it logically exists, its
 * StorageItem (full name, state and storage location), and its children keyed by full name.
 * Create, Delete, RenameTo and the write openings change this state and then call RequiresUpdate,
 * which sets the item's state and registers it with a Storage. Create, Delete, OpenRead, OpenWrite
 * and the public RenameTo hold a Handler reference while they work. Read and write streams pass
 * through overridable hooks, and a non-storage-only write stream is wrapped in a NotifyStream
 * whose close event disposes the storage stream and clears the single-writer flag.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.IO;
using Xceed.Utils.Paths;
using Xceed.FileSystem;
using Xceed.Utils.Streams;
using Xceed.Utils.Storage;

#endregion Namespaces

namespace Xceed.Utils.Storage
{
  abstract class StorageItemHandler
  {
    private StorageHandler m_handler;
    /// <summary>
    /// Keys are full names compared ordinally without case, so two names that differ only in case
    /// are the same child in AddChild and RenameChild.
    /// </summary>
    private IDictionary<string, StorageItemHandler> m_children =
      new SortedDictionary<string, StorageItemHandler>( StringComparer.OrdinalIgnoreCase );

    /// <summary>
    /// Left unset by the (handler, exists) constructor. FullName, Name, Persistent and
    /// StorageOffset dereference it, so a subclass must assign it before any of them is used.
    /// </summary>
    protected StorageItem m_item;
    /// <summary>
    /// Logical existence, which differs from Persistent: an item can exist before any storage holds
    /// its data.
    /// </summary>
    private bool m_exists;

    /// <summary>
    /// The four duplicate fields carry GetNextUniqueFullName's progress between calls, and an index
    /// of 0 means it has not started yet.
    /// </summary>
    private string m_duplicatePath;
    private string m_duplicateName;
    private string m_duplicateExtension;
    private int m_duplicateIndex;

    /// <summary>
    /// Set while a notifying write stream is open, so that only one such stream exists at a time.
    /// It is cleared when that stream closes or when preparing it fails.
    /// </summary>
    private bool m_openForWriting;

    #region IsFolder property

    public abstract bool IsFolder
    {
      get;
    }

    #endregion

    #region IsRootFolder property

    public abstract bool IsRootFolder
    {
      get;
    }

    #endregion

    #region FullNameTooLong protected methods

    /// <summary>
    /// GetNextUniqueFullName asks this whenever a candidate is unique; a true answer makes it
    /// shorten the base name by one character and try the same index again.
    /// </summary>
    protected abstract bool FullNameTooLong( string path, string name );

    #endregion

    #region Constructors

    /// <summary>
    /// Used for an item that already has a StorageItem, so it starts out existing.
    /// </summary>
    protected StorageItemHandler( StorageHandler handler, StorageItem item )
    {
      if( handler == null )
        throw new ArgumentNullException( "handler" );

      if( item == null )
        throw new ArgumentNullException( "item" );

      m_handler = handler;
      m_item    = item;
      m_exists  = true;
    }

    /// <summary>
    /// Does not set m_item; the caller chooses whether the item starts out existing.
    /// </summary>
    protected StorageItemHandler( StorageHandler handler, bool exists )
    {
      if ( handler == null )
        throw new ArgumentNullException( "handler" );

      m_handler = handler;
      m_exists = exists;
    }

    #endregion

    #region Exists property

    public bool Exists
    {
      get { return m_exists; }
    }

    #endregion

    #region FullName property

    public string FullName
    {
      get { return m_item.FullName; }
    }

    #endregion

    #region Handler property

    public StorageHandler Handler
    {
      get { return m_handler; }
    }

    #endregion

    #region Item property

    public StorageItem Item
    {
      get { return m_item; }
    }

    #endregion

    #region Name property

    public string Name
    {
      get
      {
        var fullName = this.FullName;
        // Trailing separators are trimmed first, so a folder name that ends in the separator gives
        // its last segment instead of an empty name.
        fullName = fullName.TrimEnd( Xceed.Utils.Paths.Path.DirectorySeparatorChar );
        return Xceed.Utils.Paths.Path.GetFileNameSimple( fullName );
      }
    }

    #endregion

    #region ParentFullName property

    public virtual string ParentFullName
    {
      get { return GetParentFullName( this.FullName ); }
    }

    #endregion

    #region Persistent property

    public bool Persistent
    {
      // True once the item's location names a Storage, whatever Exists says.
      get { return ( this.Item.Location.Storage != null ); }
    }

    #endregion

    #region StorageOffset property

    public long StorageOffset
    {
      get { return m_item.Location.Offset; }
    }

    #endregion

    #region GetParentFullName public methods

    /// <summary>
    /// Trims trailing separators, takes the directory part, then ends the result with exactly one
    /// separator, so a file name and a folder name both give a parent folder name in the form used
    /// as a child key.
    /// </summary>
    public static string GetParentFullName( string fullName )
    {
      fullName = fullName.TrimEnd( Xceed.Utils.Paths.Path.DirectorySeparatorChar );
      fullName = Xceed.Utils.Paths.Path.GetDirectoryNameSimple( fullName );
      fullName = fullName.TrimEnd( Xceed.Utils.Paths.Path.DirectorySeparatorChar ) + Xceed.Utils.Paths.Path.DirectorySeparatorString;
      return fullName;
    }

    #endregion

    #region AddChild public methods

    /// <summary>
    /// A child already stored under the same name, compared without case, is replaced. Its item is
    /// marked Discarded only when it is persistent, because a child with no storage has no data to
    /// drop.
    /// </summary>
    public void AddChild( StorageItemHandler child )
    {
      string fullName = child.FullName;

      if ( m_children.ContainsKey( fullName ) )
      {
        StorageItemHandler currentChild = m_children[fullName];

        if ( currentChild.Persistent )
        {
          currentChild.Item.State = StorageItemState.Discarded;
        }

        m_children.Remove( fullName );
      }

      m_children.Add( fullName, child );
    }

    #endregion

    #region GetChildItems public methods

    /// <summary>
    /// Appends to the caller's list without clearing it, in key order. With onlyExisting false,
    /// deleted children are included too.
    /// </summary>
    public void GetChildItems( List<StorageItemHandler> childItems, bool onlyExisting )
    {
      foreach ( var child in m_children.Values )
      {
        if ( ( onlyExisting == false ) || child.Exists )
          childItems.Add( child );
      }
    }

    #endregion

    #region Create public methods

    /// <summary>
    /// Sets m_exists before OnCreated and RequiresUpdate, because the default IsPersistent reads
    /// Exists, and a false value would make RequiresUpdate treat the item as discarded. A failure
    /// in either call resets it.
    /// </summary>
    public void Create()
    {
      if( this.Exists )
        throw new FileSystemInternalException( "Trying to create an already existing item." );

      this.Handler.AddReference();

      try
      {
        m_exists = true;

        try
        {
          this.OnCreated( false );
          this.RequiresUpdate();
        }
        catch
        {
          m_exists = false;
          throw;
        }
      }
      finally
      {
        this.Handler.ReleaseReference();
      }
    }

    #endregion

    #region Delete public methods

    /// <summary>
    /// Clears m_exists first, so RequiresUpdate takes its non-persistent branch: an item that has a
    /// storage is marked Discarded, and one without a storage is not registered.
    /// </summary>
    public void Delete()
    {
      if( !this.Exists )
        throw new FileSystemInternalException( "Trying to delete a non-existing item." );

      this.Handler.AddReference();

      try
      {
        m_exists = false;

        this.OnDeleted();
        this.RequiresUpdate();
      }
      finally
      {
        this.Handler.ReleaseReference();
      }
    }

    #endregion

    #region ForceFullName public methods

    /// <summary>
    /// Changes only the item's name; unlike RenameTo it does not update the Handler or the parent's
    /// child list, and it does not call RequiresUpdate.
    /// </summary>
    public void ForceFullName( string fullName )
    {
      this.Item.FullName = fullName;
    }

    #endregion

    #region GetNextUniqueFullName public methods

    /// <summary>
    /// The first call splits the full name into its folder path, its base name and a format string
    /// that puts the index in braces in front of the extension, so the first candidate reads
    /// base{2} followed by the extension. The index and any shortening of the base name are kept
    /// for later calls, so each call continues where the last one stopped.
    /// </summary>
    public string GetNextUniqueFullName()
    {
      if( m_duplicateIndex == 0 )
      {
        string fullName = this.FullName;
        string name = this.Name;

        int lastSeparator = fullName.LastIndexOf(Xceed.Utils.Paths.Path.DirectorySeparatorChar);

        m_duplicatePath = fullName.Substring(0, lastSeparator + 1);

        string nameOnly = Xceed.Utils.Paths.Path.GetFileNameWithoutExtensionSimple(name);
        string extension = Xceed.Utils.Paths.Path.GetExtensionSimple(name);

        m_duplicateName = nameOnly;
        m_duplicateExtension = "{{{0}}}" + extension;

        m_duplicateIndex = 2;
      }

      while( true )
      {
        // The post-increment means each index is used at most once, in this call or a later one.
        string extension = string.Format( m_duplicateExtension, m_duplicateIndex++ );

        while( true )
        {
          string name = m_duplicateName + extension;

          // A name that is already taken leaves the inner loop, and the next index is tried with
          // the base name as it stands.
          if( !this.Handler.NewFileNameUnique( m_duplicatePath + name ) )
            break;

          if( !this.FullNameTooLong( m_duplicatePath, name ) )
            return ( m_duplicatePath + name );

          // Shortening stops once the base name is empty, because a still-too-long name cannot be
          // made shorter.
          if( m_duplicateName.Length == 0 )
          {
            throw new FileSystemNotSupportedException(
              "Duplicate filename too long.",
              null );
          }

          // For example, if base{5} plus the extension is unique but too long, the base loses its
          // last character and index 5 is tried again. The shorter base is kept for later calls.
          m_duplicateName = m_duplicateName.Substring( 0, m_duplicateName.Length - 1 );
        }
      }
    }

    #endregion

    #region OpenRead public methods

    public Stream OpenRead( FileSystemEventsSession session, FileShare share )
    {
      return this.OpenRead( session, share, null );
    }

    public Stream OpenRead( FileSystemEventsSession session, FileShare share, object context )
    {
      return this.OpenRead( session, share, null, context );
    }

    public virtual Stream OpenRead( FileSystemEventsSession session, FileShare share, Stream storageStream, object context )
    {
      if( !this.Exists )
        throw new FileSystemInternalException( "Trying to open a non-existing item." );

      // An item with no data returns Stream.Null without taking a reference, calling hooks or
      // touching storage.
      if( ( this.Item.Location.DataSize == 0 ) )
      {
        return Stream.Null;
      }

      this.Handler.AddReference();

      try
      {
        return DoOpenRead( session, share, storageStream, context );
      }
      finally
      {
        this.Handler.ReleaseReference();
      }
    }

    #endregion

    #region DoOpenRead protected methods

    /// <summary>
    /// OnPreparingStorageOpenRead runs first. Then either the item's own storage opens the stream,
    /// or a supplied stream is wrapped in a TransientStream. OnPreparingReadStream may layer
    /// further streams on it, and if that hook throws, the storage stream is closed before the
    /// exception is rethrown.
    /// </summary>
    protected Stream DoOpenRead( FileSystemEventsSession session, FileShare share, Stream storageStream, object context )
    {
      StorageKey location = this.Item.Location;

      this.OnPreparingStorageOpenRead( session, share, context );

      if( storageStream == null )
      {
        Storage storage = location.Storage;
        storageStream = storage.OpenRead( session, this.Item, context );
      }
      else
      {
        storageStream = new Xceed.Utils.Streams.TransientStream( storageStream );
      }

      try
      {
        return this.OnPreparingReadStream( session, share, storageStream, context );
      }
      catch
      {
        storageStream.Close();
        throw;
      }
    }
    #endregion

    #region OpenRepackReadStream public methods

    /// <summary>
    /// Used during repacking. Unlike OpenRead, it skips the Exists and empty-data checks and takes
    /// no Handler reference, and it always reads with FileShare.Read.
    /// </summary>
    public virtual Stream OpenRepackReadStream( FileSystemEventsSession session, Stream storageStream )
    {
      return DoOpenRead( session, FileShare.Read, storageStream, null );
    }

    #endregion

    #region OpenWrite public methods

    public Stream OpenWrite( FileSystemEventsSession session )
    {
      return( this.OpenWrite( session, false ) );
    }

    public Stream OpenWrite( FileSystemEventsSession session, bool createWrite )
    {
      return( this.OpenWrite( session, createWrite, false, null ) );
    }

    /// <summary>
    /// Works in three steps: validate, obtain the raw stream, then wrap it. All three run under one
    /// Handler reference.
    /// </summary>
    public virtual Stream OpenWrite( FileSystemEventsSession session, bool createWrite,
      bool openStorageOnly, Stream outputStream )
    {
      this.OpenWriteValidateParameters( session, createWrite, openStorageOnly, outputStream );

      this.Handler.AddReference();

      Stream writeStream; // note: the Stream object returned to caller
      try
      {
        var storageStream = this.OpenWriteObtainStream( session, createWrite, openStorageOnly, outputStream );
        writeStream = this.OpenWritePrepareStream( session, createWrite, openStorageOnly, outputStream, storageStream );
      } // try
      catch
      {
        // A create-write that fails, opening storage included, leaves no item behind.
        if ( createWrite && !openStorageOnly )
          m_exists = false;

        throw;
      } // catch
      finally
      {
        this.Handler.ReleaseReference();
      } // finally

      return writeStream;
    }

    /// <summary>
    /// A create-write requires that the item does not exist yet, while any other write requires
    /// that it does. Only one non-storage-only write stream may be open at a time; storage-only
    /// opens are not limited.
    /// </summary>
    protected void OpenWriteValidateParameters( FileSystemEventsSession session, bool createWrite,
      bool openStorageOnly, Stream outputStream )
    {
      if ( createWrite )
      {
        // Check if the file already exists
        if ( this.Exists )
          throw new FileSystemInternalException( "Trying to create an already existing item." );
      }
      else if ( !this.Exists )
        throw new FileSystemInternalException( "Trying to open a non-existing item." );

      if ( !openStorageOnly
        && m_openForWriting )
        throw new FileSystemNotSupportedException( "Cannot open this file for writing more than once.", null );
    }

    /// <summary>
    /// OnOpeningStorageItemWriteStream runs before anything changes, including the create-write
    /// marking below.
    /// </summary>
    protected Stream OpenWriteObtainStream( FileSystemEventsSession session, bool createWrite,
      bool openStorageOnly, Stream outputStream )
    {
      this.OnOpeningStorageItemWriteStream( session, createWrite, openStorageOnly, outputStream );

      // On a create-write, the item is marked existing before storage is opened, so that
      // RequiresUpdate sees it as persistent. OpenWrite undoes this if a later step fails.
      if ( !openStorageOnly )
      {
        if ( createWrite )
        {
          m_exists = true;
          this.OnCreated(createWrite);
        }
      }

      // A caller-supplied output stream is used as it is, and RequiresUpdate is skipped. Otherwise
      // RequiresUpdate registers the item, with allowAdd false for a create-write and true for an
      // overwrite, and returns the Storage that opens the stream.
      Stream writer = outputStream;

      if ( outputStream == null )
      {
        var storage = this.RequiresUpdate( !createWrite );
        writer = storage.OpenWrite( session, this.Item, createWrite );
      }
      return writer;
    }

    /// <summary>
    /// A storage-only open returns the raw stream. Otherwise the stream is wrapped in a
    /// TransientStream, passed to OnPreparingWriteStream, and wrapped in a NotifyStream whose
    /// context keeps the raw stream so that the close handler can dispose it.
    /// OnStorageItemWriteStreamOpened runs in both cases.
    /// </summary>
    protected Stream OpenWritePrepareStream( FileSystemEventsSession session, bool createWrite,
      bool openStorageOnly, Stream outputStream, Stream storageStream )
    {
      Stream writeStream;
      if ( openStorageOnly )
      {
        writeStream = storageStream;
      } // if
      else
      {
        Stream transientStream = new Xceed.Utils.Streams.TransientStream( storageStream );
        // Set before the hook runs, so it is already true when the NotifyStream appears; the catch
        // below resets it.
        m_openForWriting = true;

        try
        {
          transientStream = this.OnPreparingWriteStream( session, transientStream, openStorageOnly );

          var notifyStreamWriteContext =
            new StorageItemHandler.NotifyStreamWriteContext();

          notifyStreamWriteContext.StorageStream = storageStream;
          notifyStreamWriteContext.OpenPhysicalMediaOnly = openStorageOnly;
          notifyStreamWriteContext.OutputStream = outputStream;

          var notifyStream = new NotifyStream( transientStream, notifyStreamWriteContext );
          notifyStream.WritingToStream += new WritingToStreamEventHandler( this.NotifyStream_WritingToStream );
          notifyStream.ClosingStream += new ClosingStreamEventHandler( this.NotifyStream_ClosingWriteStream );

          writeStream = notifyStream;
        }
        catch
        {
          // The stream is closed only when it came from storage, never when the caller supplied
          // it.
          if ( ( outputStream == null ) && ( storageStream != null ) )
          {
            storageStream.Close();
          }

          m_openForWriting = false;

          if ( createWrite )
            m_exists = false;

          throw;
        }
      } // else

      writeStream = this.OnStorageItemWriteStreamOpened( session, createWrite, openStorageOnly,
        writeStream );
      return writeStream;
    } // OpenWritePrepareStream()

    #endregion

    #region OpenRepackWriteStream public methods

    /// <summary>
    /// Validates the call as an overwrite and obtains the raw stream without wrapping it or taking
    /// a reference. PrepareRepackWriteStream adds the wrapping afterwards.
    /// </summary>
    public virtual Stream OpenRepackWriteStream( FileSystemEventsSession session, Stream outputStream )
    {
      this.OpenWriteValidateParameters( session, false, false, outputStream );

      return (OpenWriteObtainStream( session, false, false, outputStream ) );
    }

    #endregion

    #region PrepareRepackWriteStream public methods

    public virtual Stream PrepareRepackWriteStream( FileSystemEventsSession session,
      Stream outputStream, Stream repackStream )
    {
      // A non-null repack stream gets its own TransientStream before OpenWritePrepareStream wraps
      // it again; a null one is passed through as null.
      if( repackStream != null )
      {
        repackStream = new Xceed.Utils.Streams.TransientStream( repackStream );
      }

      // Passing outputStream here means that if preparation fails, a repack stream is closed only
      // when outputStream is null.
      return this.OpenWritePrepareStream(session, false, false, outputStream, repackStream);
    }

    #endregion

    #region RenameTo public methods

    public void RenameTo( string fullName )
    {
      // The comparison is ordinal and case-sensitive, so a rename that only changes case still
      // runs.
      if( this.FullName != fullName )
      {
        this.Handler.AddReference();

        try
        {
          var parent = this.Handler.GetItem( this.ParentFullName, false );
          this.RenameTo( parent, fullName );
        }
        finally
        {
          this.Handler.ReleaseReference();
        }
      }
    }

    #endregion

    #region ReplaceChildren public methods

    /// <summary>
    /// Copies the other handler's entries into a new SortedList with the same case-insensitive
    /// ordering. The child handlers themselves are shared, not copied, so later changes to the
    /// dictionary itself are not shared.
    /// </summary>
    public void ReplaceChildren( StorageItemHandler replaced )
    {
      m_children = new SortedList<string, StorageItemHandler>(
        replaced.m_children, StringComparer.OrdinalIgnoreCase );
    }
    #endregion

    #region RenameChild public methods

    /// <summary>
    /// The old key is removed first. The new key may then take the child only if it is free or held
    /// by an item that is Unassigned or Discarded; any other occupant raises
    /// ItemAlreadyExistsException.
    /// </summary>
    public void RenameChild( StorageItemHandler child, string currentFullName, string newFullName )
    {
      m_children.Remove( currentFullName );
      StorageItemHandler currentChild;

      if ( !m_children.TryGetValue( newFullName, out currentChild ) )
      {
        m_children.Add ( newFullName, child );
        return;
      }

      StorageItemState currentState = currentChild.Item.State;

      if ( ( currentState == StorageItemState.Unassigned ) ||
           ( currentState == StorageItemState.Discarded ) )
      {
        m_children[ newFullName ] = child;
        return;
      }

      string messageException = string.Format
        ( "RenameChild() is attempting to replace an existing child <{0}> of state '{1}' with another item. The existing child should either be not in the list or be unassigned or have been discarded.",
        newFullName, currentState );

      throw new ItemAlreadyExistsException( messageException, null );
    }

    #endregion

    #region RenameTo protected methods

    /// <summary>
    /// Sets the new name, then informs the Handler and the parent, then renames each child under
    /// the new name. A child file x becomes the new name plus x, and a child folder y also gets a
    /// trailing separator, so a folder's new name must end in the separator.
    /// </summary>
    protected void RenameTo( StorageItemHandler parent, string fullName )
    {
      string currentFullName = this.Item.FullName;

      try
      {
        this.Item.FullName = fullName;
        this.Handler.RenameItem( this, currentFullName, fullName );
        parent.RenameChild( this, currentFullName, fullName );

        // The children are copied first, because each child's RenameTo calls this.RenameChild,
        // which edits m_children while the loop runs.
        SortedList<string, StorageItemHandler> sortedChildren =
          new SortedList<string, StorageItemHandler>
            ( m_children, StringComparer.OrdinalIgnoreCase );

        foreach( StorageItemHandler child in sortedChildren.Values )
        {
          string childFullName = fullName + child.Name;

          if( child.IsFolder )
            childFullName += Xceed.Utils.Paths.Path.DirectorySeparatorChar;

          child.RenameTo( this, childFullName );
        }

        this.RequiresUpdate();
      }
      catch
      {
        // Restores this item's previous name before the exception is rethrown.
        this.Item.FullName = currentFullName;
        throw;
      }
    }
    #endregion

    #region OnCreated protected methods

    /// <summary>
    /// Receives false from Create and true from the create-write path of OpenWrite, where m_exists
    /// has just been set.
    /// </summary>
    protected virtual void OnCreated( bool createdForImmediateWrite )
    {
    }
    #endregion

    #region OnDeleted protected methods

    /// <summary>
    /// Runs after m_exists is cleared and before RequiresUpdate.
    /// </summary>
    protected virtual void OnDeleted()
    {
    }
    #endregion

    #region OnPreparingStorageOpenRead protected methods

    protected virtual void OnPreparingStorageOpenRead( FileSystemEventsSession session, FileShare share, object context )
    {
    }
    #endregion

    #region OnPreparingReadStream protected methods

    /// <summary>
    /// May return a wrapping stream; if it throws, DoOpenRead closes the storage stream.
    /// </summary>
    protected virtual Stream OnPreparingReadStream( FileSystemEventsSession session, FileShare share,
      Stream stream, object context )
    {
      return stream;
    }
    #endregion

    #region OnOpeningStorageItemWriteStream protected methods

    protected virtual void OnOpeningStorageItemWriteStream( FileSystemEventsSession session, bool createWrite,
      bool openStorageOnly, Stream outputStream )
    {
    }
    #endregion

    #region OnPreparingWriteStream protected methods

    /// <summary>
    /// Prepares the write stream of the item before it is wrapped for notifications.
    /// </summary>
    /// <param name="session">The logical operation to which this call applies.</param>
    /// <param name="stream">The stream.</param>
    /// <param name="openStorageOnly">Whether only the storage is being opened.</param>
    /// <returns>The write stream for the item.</returns>
    protected virtual Stream OnPreparingWriteStream( FileSystemEventsSession session, Stream stream, bool openStorageOnly)
    {
      return stream;
    }

    #endregion

    #region OnStorageItemWriteStreamOpened protected methods

    /// <summary>
    /// Allows for additional stream layering - post-activities just before returning.
    /// </summary>
    /// <param name="session">The logical operation to which this call applies.</param>
    /// <param name="createWrite">Whether the item is being created.</param>
    /// <param name="openStorageOnly">Whether only storage needs opening. Used during the repacking process.</param>
    /// <param name="writeStream">The write stream for the item.</param>
    /// <returns>An update of the current write stream.</returns>
    protected virtual Stream OnStorageItemWriteStreamOpened( FileSystemEventsSession session, bool createWrite,
      bool openStorageOnly, Stream writeStream )
    {
      return writeStream;
    }
    #endregion

    #region OnWritingToStream protected methods

    /// <summary>
    /// Called for each write to a NotifyStream made by OpenWritePrepareStream.
    /// </summary>
    protected virtual void OnWritingToStream( Xceed.Utils.Streams.NotifyStream stream, DataNotifyStreamArgs args )
    {
    }
    #endregion

    #region OnClosingWriteStream protected methods

    /// <summary>
    /// Finalization of a write stream, called by the ClosingStream event.
    /// </summary>
    /// <param name="stream">The stream being closed.</param>
    /// <param name="notifyStreamWriteContext">More information on the stream being closed.</param>
    protected virtual void OnClosingWriteStream(Xceed.Utils.Streams.NotifyStream stream, NotifyStreamWriteContext notifyStreamWriteContext)
    {
    }
    #endregion

    #region IsPersistent protected methods

    /// <summary>
    /// Chooses the branch that RequiresUpdate takes; by default a deleted item is treated as not
    /// persistent.
    /// </summary>
    protected virtual bool IsPersistent()
    {
      return this.Exists;
    }
    #endregion

    #region RequiresUpdate protected methods

    protected Storage RequiresUpdate()
    {
      return RequiresUpdate( true, false );
    }

    protected virtual Storage RequiresUpdate( bool allowAdd )
    {
      return RequiresUpdate( allowAdd, false );
    }

    /// <summary>
    /// For a persistent item, the state becomes NeedRepack when asked, and NeedUpdate otherwise
    /// unless a repack is already pending, so a repack is never downgraded. The Handler finds a
    /// Storage if the item has none. An item that is not persistent but has a storage is marked
    /// Discarded and registered with allowAdd true. An item with neither gets no change, and null
    /// is returned.
    /// </summary>
    protected virtual Storage RequiresUpdate( bool allowAdd, bool needsRepack )
    {
      var item = this.Item;
      var storage = item.Location.Storage;

      if ( this.IsPersistent() )
      {
        if ( needsRepack )
        {
          item.State = StorageItemState.NeedRepack;
        }
        else if ( item.State != StorageItemState.NeedRepack )
        {
          item.State = StorageItemState.NeedUpdate;
        }

        if ( storage == null )
        {
          storage = this.Handler.FindStorageForUpdate( item );
        }

        storage.RequiresUpdate( item, allowAdd );
      }
      else if ( ( storage != null ) )
      {
        item.State = StorageItemState.Discarded;
        storage.RequiresUpdate( item, true );
      }

      return storage;
    }

    protected Storage RequiresRepack()
    {
      return RequiresUpdate( true, true );
    }

    #endregion

    #region NotifyStream private methods

    private void NotifyStream_WritingToStream( object sender, DataNotifyStreamArgs args )
    {
      this.OnWritingToStream( sender as NotifyStream, args );
    }

    /// <summary>
    /// The storage stream is disposed after OnClosingWriteStream, even when the hook throws, and
    /// m_openForWriting is cleared in every case.
    /// </summary>
    private void NotifyStream_ClosingWriteStream( object sender, NotifyStreamArgs args )
    {
      NotifyStreamWriteContext notifyStreamWriteContext =
        ( NotifyStreamWriteContext ) args.UserData;
      try
      {
        using ( notifyStreamWriteContext.StorageStream )
        {
          this.OnClosingWriteStream( sender as NotifyStream, notifyStreamWriteContext );
        }
      }
      finally
      {
        m_openForWriting = false;
      }
    }

    /// <summary>
    /// Travels as the NotifyStream's user data. OpenPhysicalMediaOnly is false whenever
    /// OpenWritePrepareStream builds it, because only the non-storage-only branch creates one.
    /// </summary>
    protected class NotifyStreamWriteContext
    {
      public Stream StorageStream;
      public bool OpenPhysicalMediaOnly;
      public Stream OutputStream;
    } // NotifyStreamWriteContext
    #endregion
  } // StorageItemHandler
} // Xceed.Utils.Storage namespace
