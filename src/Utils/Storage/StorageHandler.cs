/*
 * Keeps an in-memory index of archive item handlers, keyed by full name, on top of a main file and
 * its storage, and tracks how many callers are using it. BeginUpdate reloads the index from the
 * main file when the first reference is taken, then adds a reference. EndUpdate drops a reference;
 * when the count reaches zero after RequiresUpdate has flagged changes, Rebuild writes the main
 * storage and records the file's size and write time. Refresh reloads only when those recorded
 * values differ from the file on disk, or when forced, and does nothing while references are held.
 * Items added through AddItem or GetItem are linked to a parent handler, which GetItem creates on
 * demand, and file/folder name clashes go through OnDuplicateItem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Xceed.FileSystem;
using Xceed.Utils.Paths;
using Xceed.Utils.Files;
using Xceed.Utils;
using Xceed.Utils.Streams;
using Xceed.Zip;

using Path = Xceed.Utils.Paths.Path;

namespace Xceed.Utils.Storage
{
  /// <summary>
  /// Base for archive-format handlers. Subclasses supply the storage, the item handlers, the root
  /// handler and the split/span settings, while this class owns the name index, the reference count
  /// and the rebuild cycle.
  /// </summary>
  internal abstract class StorageHandler
  {
    protected StorageHandler( AbstractFile mainFile )
      : this( mainFile, null )
    {
    }

    /// <summary>
    /// When no dictionary is given, a sorted, ordinal case-insensitive one is used, so "A.txt" and
    /// "a.txt" share one key. A caller-supplied dictionary keeps its own comparer.
    /// </summary>
    protected StorageHandler( AbstractFile mainFile, IDictionary<string, StorageItemHandler> itemHandlers )
    {
      if( mainFile == null )
      {
        throw new ArgumentNullException( "mainFile" );
      }

      m_mainFile = mainFile;
      if( itemHandlers == null )
        itemHandlers = new SortedDictionary<string, StorageItemHandler>( StringComparer.OrdinalIgnoreCase );
      m_itemHandlers = itemHandlers;
    }

#region Static Properties

    /// <summary>
    /// Setting null restores the system temp path. Each instance copies this value into its own
    /// temp folder when it is constructed, so a later change only reaches existing handlers whose
    /// TempFolder is then set to null.
    /// </summary>
    public static AbstractFolder DefaultTempFolder
    {
      get
      {
        return mg_defaultTempFolder;
      }
      set
      {
        if( value == null )
        {
          mg_defaultTempFolder = new DiskFolder( System.IO.Path.GetTempPath() );
        }
        else
        {
          mg_defaultTempFolder = value;
        }
      }
    }

    static AbstractFolder mg_defaultTempFolder = new DiskFolder( System.IO.Path.GetTempPath() );

#endregion

#region Public Properties

    public AbstractFile MainFile
    {
      get
      {
        return m_mainFile;
      }
      set
      {
        m_mainFile = value;
      }
    }

    public Storage MainStorage
    {
      get
      {
        return m_mainStorage;
      }
    }

    /// <summary>
    /// Null falls back to the current DefaultTempFolder rather than clearing the folder.
    /// </summary>
    public AbstractFolder TempFolder
    {
      get
      {
        return m_tempFolder;
      }
      set
      {
        if( value == null )
        {
          m_tempFolder = mg_defaultTempFolder;
        }
        else
        {
          m_tempFolder = value;
        }

      }
    }

    public abstract uint LastDiskNumber
    {
      get;
    }

    public abstract bool CanSplit
    {
      get;
    }

    public abstract ulong SplitSize
    {
      get;
      set;
    }

    public abstract bool AllowSpanning
    {
      get;
      set;
    }

    public abstract bool IsSplittingOrSpanning
    {
      get;
      set;
    }

    public abstract bool IsSplitOrSpanned
    {
      get;
      set;
    }

    /// <summary>
    /// Returns the dictionary's live value collection, not a snapshot; with the default dictionary
    /// it is ordered by full name, ignoring case.
    /// </summary>
    public ICollection<StorageItemHandler> ItemHandlers
    {
      get
      {
        return m_itemHandlers.Values;
      }
    }

    public abstract Stream CreateNewStorageStream( FileSystemEventsSession session, ISpannedStorage storage, Stream innerStream, bool writing );

#endregion

#region Members

    public void AddItem( StorageItem item )
    {
      StorageItemHandler itemHandler;
      this.AddItem( item, out itemHandler );
    }

    /// <summary>
    /// A handler whose full name is already indexed is either dropped or takes over the old entry.
    /// A new folder is checked against a file of the same name without the trailing separator, and
    /// a new file is checked against a folder with it. Only persistent existing entries go to
    /// OnDuplicateItem; a non-persistent one is silently replaced. Rename from OnDuplicateItem
    /// restarts the add through AddItem(item), except when a folder meets a file, where the
    /// existing file was renamed out of the way.
    /// </summary>
    public virtual void AddItem( StorageItem item, out StorageItemHandler itemHandler )
    {
      // Get a new item handler.
      itemHandler = CreateItemHandler( item );
      string fullName = itemHandler.FullName;

    // Check for a duplicate.
    if( m_itemHandlers.ContainsKey( fullName ) )
    {
      // non-persistent items do not need to be added.
      if( !itemHandler.Persistent )
      {
        return;
      }

      StorageItemHandler existingItemHandler = m_itemHandlers[ fullName ];
      if( existingItemHandler.Persistent )
      {
        // Replace falls through to the removal below, so the new handler adopts the old handler's
        // children.
        switch( this.OnDuplicateItem( existingItemHandler, itemHandler, false ) )
        {
          case DuplicateItemAction.Replace:
            break;

          case DuplicateItemAction.Skip:
            return;

          case DuplicateItemAction.Rename:
            this.AddItem( item );
            return;

          default:
            throw new FileSystemInternalException( "Unknown DuplicateItemAction value." );
        }
      }

      // The new item handler is replaces the old non-persistent (placeholder) item handler.
      m_itemHandlers.Remove( fullName );
      itemHandler.ReplaceChildren( existingItemHandler );
    }
    else
    {
      // 'Folder' checks (important for non-Zip archives)
      if( itemHandler.IsFolder )
      {
        // Check if there is already a File with this name.

        string fileName = fullName.Substring( 0, fullName.Length - 1 );
        // For a folder named "docs" plus the separator, fileName is "docs". Passing true lets
        // OnDuplicateItem rename the existing file, after which the folder is added under its own
        // name.
        if( m_itemHandlers.ContainsKey( fileName ) )
        {
          StorageItemHandler existingItemHandler = m_itemHandlers[ fileName ];
          if( existingItemHandler.Persistent )
          {
            switch( this.OnDuplicateItem( existingItemHandler, itemHandler, true ) )
            {
              case DuplicateItemAction.Replace:
                // A folder cannot replace an existing file.
                throw new FileSystemInternalException( "Invalid operation on duplicate item." );

              case DuplicateItemAction.Skip:
                return;

              case DuplicateItemAction.Rename:
                break;

              default:
                throw new FileSystemInternalException( "Unknown DuplicateItemAction value." );
            }
          }
        }
      }
      else
      {
        // Check if there is a Folder with this name
        string folderName = fullName + Path.DirectorySeparatorString;
        if( m_itemHandlers.ContainsKey( folderName ) )
        {
          StorageItemHandler existingItemHandler = m_itemHandlers[ folderName ];
          if( existingItemHandler.Persistent )
          {
            switch( this.OnDuplicateItem( existingItemHandler, itemHandler, false ) )
            {
              case DuplicateItemAction.Replace:
                break;

              case DuplicateItemAction.Skip:
                return;

              case DuplicateItemAction.Rename:
                this.AddItem( item );
                return;

              default:
                throw new FileSystemInternalException( "Unknown DuplicateItemAction value." );
            }
          }
        }
      }
    }

    // The parent chain is resolved with exists set to true, so any missing ancestor folders are
    // created as existing handlers.
    m_itemHandlers.Add( fullName, itemHandler );

    StorageItemHandler parentItemHandler = this.GetItem( itemHandler.ParentFullName, true );
    parentItemHandler.AddChild( itemHandler );
    }

    /// <summary>
    /// Unlike GetExistingItem, this takes a reference, so it throws while a rebuild is running.
    /// When no update is open, the release brings the count back to zero and can start a pending
    /// rebuild.
    /// </summary>
    public StorageItemHandler FindItem( string fullName )
    {
      if( String.IsNullOrEmpty( fullName ) )
      {
        return null;
      }

      StorageItemHandler itemHandler = null;

      this.AddReference();
      try
      {
        if( m_itemHandlers.ContainsKey( fullName ) )
        {
          itemHandler = m_itemHandlers[ fullName ];
        }
      }
      finally
      {
        this.ReleaseReference();
      }

      return itemHandler;
    }

    /// <summary>
    /// Creates missing handlers recursively up the ParentFullName chain until an indexed ancestor
    /// is found; ResetContents keeps the root indexed to end that walk. Null and empty names are
    /// rejected rather than returning null as FindItem does.
    /// </summary>
    public virtual StorageItemHandler GetItem( string fullName, bool exists )
    {
      if( fullName == null )
      {
        throw new ArgumentNullException( "fullName" );
      }
      if( fullName.Length == 0 )
      {
        throw new ArgumentException( "The fullName cannot be empty.", "fullName" );
      }

      this.AddReference();
      try
      {
        StorageItemHandler itemHandler;
        itemHandler = this.GetExistingItem( fullName );

        if( itemHandler != null )
          return itemHandler;
        
        itemHandler = this.CreateItemHandler( fullName, exists );
        m_itemHandlers.Add( fullName, itemHandler );

        StorageItemHandler parentItemHandler = this.GetItem( itemHandler.ParentFullName, exists );
        parentItemHandler.AddChild( itemHandler );

        return itemHandler;
      }
      finally
      {
        this.ReleaseReference();
      }
    }

    /// <summary>
    /// A plain lookup that takes no reference and does not check for a rebuild in progress.
    /// </summary>
    public StorageItemHandler GetExistingItem( string fullName )
    {
      StorageItemHandler itemHandler = null;
      if( String.IsNullOrEmpty( fullName ) )
      {
        return null;
      }
      
      m_itemHandlers.TryGetValue( fullName, out itemHandler );
       
      return itemHandler;
    }

    /// <summary>
    /// Relies on the main storage created by Refresh. Its first item is resolved through GetItem
    /// with exists false, so a handler is created if none is indexed yet.
    /// </summary>
    public StorageItemHandler GetFirstItem()
    {
      StorageItem item = m_mainStorage.FirstItem;
      if( item == null )
      {
        return null;
      }

      return this.GetItem( item.FullName, false );
    }

    /// <summary>
    /// Only the name index changes here; parent-child links must be fixed by the caller, as
    /// OnDuplicateItem does with RenameChild. An entry already under the new name is discarded only
    /// if it does not exist; otherwise ItemAlreadyExistsException is thrown and nothing changes.
    /// </summary>
    public virtual void RenameItem( StorageItemHandler itemHandler, string currentFullName, string newFullName )
    {
      if( m_itemHandlers.ContainsKey( newFullName ) )
      {
        StorageItemHandler oldItemHandler = m_itemHandlers[ newFullName ];
        if( oldItemHandler.Exists )
        {
          throw new ItemAlreadyExistsException( "The new filename already exists.", null );
        }
        // Old one doesn't exists, so we remove it and use the new one.
        m_itemHandlers.Remove( newFullName );
      }

      // Adjust the dictionary of item handlers.
      m_itemHandlers.Remove( currentFullName );
      m_itemHandlers.Add( newFullName, itemHandler );
    }

    /// <summary>
    /// Throws while a rebuild is in progress, which blocks reads and new updates until it
    /// completes.
    /// </summary>
    public virtual void AddReference()
    {
      lock( m_lock )
      {
        this.CheckRebuilding();
        m_references++;
      }
    }

    /// <summary>
    /// The flag is only acted on when the last reference is released.
    /// </summary>
    public virtual void RequiresUpdate()
    {
      lock( m_lock )
      {
        this.m_modified = true;
      }
    }

    public long ReferenceCount
    {
      get
      {
        return m_references;
      }
    }
    
    public void ReleaseReference()
    {
      this.ReleaseReference( null );
    }
    
    /// <summary>
    /// Extra releases at a zero count are ignored. On the final release the hooks and the main
    /// storage's FinalRelease run under the lock. When changes are pending, the rebuild runs
    /// outside the lock, with m_rebuilding set so that AddReference fails meanwhile.
    /// </summary>
    public virtual void ReleaseReference( FileSystemEventsSession session )
    {
      bool lastRef = false;
      lock( m_lock )
      {
        if( m_references > 0 )
        {
          m_references--;
          if( m_references == 0 )
          {
            lastRef = true;
            m_references = 0;
            this.OnFinalRelease( session );
            m_mainStorage.FinalRelease();

            if( m_modified )
            {
              m_rebuilding = true;
            }
          }
        }
      }

      if( m_rebuilding )
      {
        if( session == null )
        {
          // Rebuild needs a session, so an empty-events session is made when the caller gave none.
          session = FileSystemEvents.Empty.CreateSession( this, null );
        }
        
        bool hadRebuildError = false;
        
        try
        {
          this.Rebuild( session );
        }
        catch
        {
          hadRebuildError = true;
          throw;
        }
        finally
        {
          // After a successful rebuild the new size and write time are recorded, so the next
          // Refresh does not mistake this write for an outside change. OnFinalReleaseCompleted
          // only runs when a rebuild happened.
          if( ( m_rebuilding ) && ( !hadRebuildError ) )
          {
            if( m_mainFile.HasLastWriteDateTime )
            {
              m_mainFile.Refresh();
              m_refreshedLastWriteDateTime = m_mainFile.LastWriteDateTime;
            }

            if( m_mainFile.Exists )
              m_refreshedSize = m_mainFile.Size;
            else
              m_refreshedSize = 0;

            if( lastRef )
            {
              this.OnFinalReleaseCompleted( session );
            }
          }
          
          lock( m_lock )
          {
            m_rebuilding = false;
            m_modified = false;
          }

          try
          {
            // After a failed rebuild, a forced Refresh reloads the index from the file on disk.
            // Errors from that reload are swallowed so the original rebuild exception is the one
            // that propagates.
            if( hadRebuildError )
            {
              // Try to fallback on the last archive state.
              this.Refresh( session, true );
            }
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Both creators place a fresh temp file in TempFolder and wrap it with the subclass's
    /// CreateStorage.
    /// </summary>
    public virtual Storage CreateNewStorage()
    {
      AbstractFile file = this.TempFolder.CreateTempFile();
      return this.CreateStorage( file );
    }

    public virtual Storage CreateNewPrefixStorage()
    {
      AbstractFile file = this.TempFolder.CreateTempFile();
      return this.CreateStorage( file );
    }

    public virtual CommitFile CreateNewCommitFile( AbstractFile matchingFile, AbstractFolder alternateWorkingFolder )
    {
      return new CommitFile( matchingFile, alternateWorkingFolder );
    }

    /// <summary>
    /// The session and disk number are not used here; the commit file targets the storage's own
    /// file.
    /// </summary>
    public virtual CommitFile CreateNewCommitFile( FileSystemEventsSession session, ISpannedStorage storage, uint diskNumber, AbstractFolder alternateWorkingFolder )
    {
      return new CommitFile( storage.StorageFile, alternateWorkingFolder );
    }

    /// <summary>
    /// A name is taken if it exists either as a file or as a folder. For "docs", both "docs" and
    /// "docs" plus the separator must be absent to return true.
    /// </summary>
    public virtual bool NewFileNameUnique( string fileName )
    {
      if( !m_itemHandlers.ContainsKey( fileName ) )
      {
        fileName += Path.DirectorySeparatorString;
        if( !m_itemHandlers.ContainsKey( fileName ) )
        {
          return true;
        }
      }

      return false;
    }

    public void Refresh( FileSystemEventsSession session )
    {
      this.Refresh( session, false );
    }

    /// <summary>
    /// Returns at once while any reference is held, so an open update never sees its index
    /// reloaded.
    /// </summary>
    public virtual void Refresh( FileSystemEventsSession session, bool forceRefresh )
    {
      lock( m_lock )
      {
        if( m_references > 0 )
        {
          return;
        }
      } //end lock

      // True if we suspect archive needs refreshing, but can't prove it.
      bool suspectRefresh = ( m_refreshedSize != 0 ) ? true : forceRefresh;
      try
      {
        // Refresh underlying file from disk in order to check if somebody did write on disk.
        if( m_mainFile.Exists )
        {
          m_mainFile.Refresh();

          if( !forceRefresh )
          {
            if( m_mainFile.HasLastWriteDateTime )
            {
              suspectRefresh = ( ( m_refreshedLastWriteDateTime != m_mainFile.LastWriteDateTime ) || ( m_refreshedSize != m_mainFile.Size ) );
            }
            else
            {
              suspectRefresh = ( m_refreshedSize != m_mainFile.Size );
            }
          }
        }
      }
      catch
      {
      }

      try
      {
        if( suspectRefresh )
        {
          // Clears the index, which now holds only the root, and drops the old storage before the
          // file is read again.
          this.ResetContents();

          // Referenced in GetRootFolders
          m_mainStorage = CreateStorage( m_mainFile );

          Stream stream = null;
          FileShare share = FileShare.Read;
          FileSystemEvents events = FileSystemEvents.Empty;

          // Take a first attempt at opening a stream with a Read parameter. If this fails for some specific exceptions,
          // a second attemps with a None share (to have more chances to open the file) will be made.
          if( m_mainFile.Exists && ( m_mainFile.Size != 0 ) )
          {
            try
            {
              stream = ( m_mainFile.OpenRead( events, null, share, FileOptions.RandomAccess ) );
            }
            catch( FileSystemNotSupportedException )
            {
              try
              {
                share = FileShare.None;
                stream = ( m_mainFile.OpenRead( events, null, share, FileOptions.RandomAccess ) );
              }
              catch
              {
                // A file that can't be opened either way is not loaded as an empty archive, which
                // an update would then write over.
                throw;
              }
            }
          }

          // An absent or empty file gives an empty archive; size 0 is stored so later checks
          // reload once the file gains content.
          if( stream == null )
          {
            m_refreshedSize = 0;
            if( m_mainFile.HasLastWriteDateTime )
            {
              m_refreshedLastWriteDateTime = m_mainFile.LastWriteDateTime;
            }
          }
          else
          {
            // The raw stream is wrapped first by the subclass's storage stream, then by
            // OnPreparingRefreshStream. If it still cannot seek, ForwardSeekableStream is added,
            // so ReadItems always gets a seekable stream.
            stream = this.CreateNewStorageStream( session, m_mainStorage, stream, false );

            stream = this.OnPreparingRefreshStream( session, share, stream );

            if( !stream.CanSeek )
            {
              stream = new ForwardSeekableStream( stream );
            }

            try
            {
              m_mainStorage.ReadItems( session, stream );

              // Size and write time are recorded only after ReadItems succeeds, so a failed read
              // leaves the old values and the next Refresh tries again.
              m_refreshedSize = m_mainFile.Size;
              if( m_mainFile.HasLastWriteDateTime )
              {
                m_refreshedLastWriteDateTime = m_mainFile.LastWriteDateTime;
              }
            }
            finally
            {
              stream.Close();
            }
          }
        }
      }
      catch( IOException exception )
      {
        // Only IOException is wrapped with the main file; other exceptions pass through unchanged.
        // In both cases the index has already been reset.
        throw new FileSystemIOException( m_mainFile, exception );
      }
    }

    /// <summary>
    /// Holds the same monitor that guards the reference count until the token is disposed. Because
    /// Monitor is re-entrant, the holding thread can still call AddReference.
    /// </summary>
    public IDisposable AcquireLockToken()
    {
      return new LockToken( m_lock );
    }

    /// <summary>
    /// Refresh runs before AddReference because Refresh does nothing once the count is above zero.
    /// Only the caller that sees a zero count runs OnFirstReference and the reload.
    /// </summary>
    public virtual void BeginUpdate( FileSystemEventsSession session )
    {
      bool first = false;
      lock( m_lock )
      {
        first = ( m_references == 0 );
      }

      if( first )
      {
        this.OnFirstReference( session );
        this.Refresh( session );
      }

      AddReference();
    }

    public virtual void EndUpdate( FileSystemEventsSession session )
    {
      this.ReleaseReference( session );
    }

    /// <summary>
    /// Storages that cannot update in place delegate the item to the slave storage returned by
    /// FindSlaveStorage.
    /// </summary>
    public Storage FindStorageForUpdate( StorageItem item )
    {
      Storage storage = this.MainStorage;
      if( !storage.CanUpdateInPlace )
      {
        storage = storage.FindSlaveStorage( item );
      }
      return storage;
    }

#endregion

#region Protected Members

    protected abstract Storage CreateStorage( AbstractFile file );

    /// <summary>
    /// The root handler is re-added right after clearing, so GetItem's parent walk always has an
    /// anchor.
    /// </summary>
    protected virtual void ResetContents()
    {
      m_mainStorage = null;
      m_itemHandlers.Clear();
      StorageItemHandler rootItemHandler = CreateRootItemHandler();
      m_itemHandlers.Add( rootItemHandler.FullName, rootItemHandler );
    }

    protected abstract StorageItemHandler CreateItemHandler( StorageItem item );
    protected abstract StorageItemHandler CreateItemHandler( string fullName, bool exists );
    protected abstract StorageItemHandler CreateRootItemHandler();

    protected virtual void Rebuild()
    {
      this.Rebuild( null );
    }

    /// <summary>
    /// Slave storages are cleaned up even when Update throws.
    /// </summary>
    protected virtual void Rebuild( FileSystemEventsSession session )
    {
      try
      {
        m_mainStorage.Update( session );
      }
      finally
      {
        m_mainStorage.CleanUpSlaveStorages();
      }
    }

    protected void CheckRebuilding()
    {
      lock( m_lock )
      {
        if( m_rebuilding )
        {
          throw new FileSystemInternalException( "Cannot read archive while it's being updated.", m_mainFile );
        }
      }
    }

    /// <summary>
    /// Returning Replace for two folders makes AddItem merge children into the new handler. With
    /// replaceExisting true, the existing file gets the next unique name in its handler, its
    /// parent's child map and the index, and the caller keeps the original name. Otherwise the new
    /// handler is renamed.
    /// </summary>
    protected virtual DuplicateItemAction OnDuplicateItem( StorageItemHandler existingItemHandler, StorageItemHandler newItemHandler, bool replaceExisting )
    {
      // By default, folders replace folders.
      if( existingItemHandler.IsFolder && newItemHandler.IsFolder )
      {
        return DuplicateItemAction.Replace;
      }

      if( replaceExisting )
      {
        string oldFullName = existingItemHandler.FullName;
        existingItemHandler.ForceFullName( existingItemHandler.GetNextUniqueFullName() );

        // Fix the parent reference.
        StorageItemHandler parentItemHandler = this.GetItem( existingItemHandler.ParentFullName, false );
        parentItemHandler.RenameChild( existingItemHandler, oldFullName, existingItemHandler.FullName );

        // Fix the collection of item handlers.
        this.RenameItem( existingItemHandler, oldFullName, existingItemHandler.FullName );

        return DuplicateItemAction.Rename;
      }
      else
      {
        string uniqueFullName = String.Empty;

        // When the new item to be added is a folder, the existing NON-replaceable item could be a folder child - 
        // the uniqueness of the new FullName (added folder) must be verified in the context of an existing file 
        // name with the same name as the added folder otherwise its possible that a folder child with the same 
        // name already exist.
        if( newItemHandler.IsFolder )
        {
          // The name is derived from the existing item, since this branch runs when the new
          // handler is a folder.
          uniqueFullName = existingItemHandler.GetNextUniqueFullName();
        }
        else
        {
          uniqueFullName = newItemHandler.GetNextUniqueFullName();
        }
        newItemHandler.ForceFullName( uniqueFullName );
        return DuplicateItemAction.Rename;
      }
    }

    /// <summary>
    /// Lets a subclass wrap or replace the read stream; the share mode passed in tells whether the
    /// fallback FileShare.None open was used.
    /// </summary>
    protected virtual Stream OnPreparingRefreshStream( FileSystemEventsSession session, FileShare share, Stream stream )
    {
      return stream;
    }

    /// <summary>
    /// Runs before the first reference's Refresh inside BeginUpdate.
    /// </summary>
    protected virtual void OnFirstReference( FileSystemEventsSession session )
    {
    }

    /// <summary>
    /// Runs under the lock on the final release, before the main storage's FinalRelease and any
    /// rebuild.
    /// </summary>
    protected virtual void OnFinalRelease( FileSystemEventsSession session )
    {
    }

    /// <summary>
    /// Runs only after a successful rebuild on the final release, outside the lock.
    /// </summary>
    protected virtual void OnFinalReleaseCompleted( FileSystemEventsSession session )
    {
    }

#endregion

    /// <summary>
    /// Enters the monitor on construction and exits it on Dispose, so it is meant for a using block
    /// on the same thread.
    /// </summary>
    private class LockToken : IDisposable
    {
      public LockToken( object locked )
      {
        if( locked == null )
        {
          throw new ArgumentNullException( "locked" );
        }

        m_lock = locked;
        Monitor.Enter( locked );
      }

      #region IDisposable Members

      void IDisposable.Dispose()
      {
        Monitor.Exit( m_lock );
      }

      #endregion

      private object m_lock;
    }

  /// <summary>
  /// Guards m_references, m_modified and m_rebuilding, and is the object AcquireLockToken holds.
  /// </summary>
  private object m_lock = new object();

  private AbstractFile m_mainFile; //1st disk for spannned archive
  private Storage m_mainStorage; //related to 1st disk, in case of spanned archive.
  /// <summary>
  /// These hold the state recorded at the last load or rebuild and are compared against the file in
  /// Refresh. The starting size of -1 is nonzero, so the first Refresh reloads.
  /// </summary>
  private DateTime m_refreshedLastWriteDateTime = DateTime.MaxValue;
  private long m_refreshedSize = -1;
  private AbstractFolder m_tempFolder = mg_defaultTempFolder;

  /// <summary>
  /// Counts the references taken through AddReference and BeginUpdate; reaching zero again starts
  /// the final-release path.
  /// </summary>
  private long m_references = 0;
  /// <summary>
  /// Set by RequiresUpdate and cleared after the rebuild attempt, whether or not it succeeded.
  /// </summary>
  private bool m_modified = false;
  /// <summary>
  /// While set, CheckRebuilding makes AddReference and lookups that take a reference throw.
  /// </summary>
  private bool m_rebuilding = false;

  /// <summary>
  /// Maps each full name to its handler. Folder names carry a trailing separator, so a file and a
  /// folder with the same base name can both be present.
  /// </summary>
  private IDictionary<string, StorageItemHandler> m_itemHandlers;
  }
}
