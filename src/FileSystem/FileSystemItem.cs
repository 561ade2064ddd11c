/*
 * Defines the abstract base for files and folders. Public properties and operations wrap protected
 * abstract or virtual Do* members that concrete item types implement, and send their failures
 * through PrepareException, so callers see a FileSystemException tagged with the item, a public
 * exception, or a FileSystemInternalException wrapper. Bulk operations (create, delete, copy,
 * move, refresh, property transfer) follow one shape. A FileSystemEventsSession is created from a
 * FileSystemEvents and filled with source/target ItemPairs by BuildList, BuildListForCreate or
 * OnNewItemToProcess. It is then drained with GetNextItemPair; for rename, delete, copy and move,
 * a failed step is retried or skipped as session.OnException decides. Writes run inside
 * AutoBatchUpdate scopes on the root folder's IBatchUpdateable, and copies can be queued to the
 * session's IMultiThreadManager instead of running inline.
 */
using System;
using System.IO;
using Xceed.Utils.Exceptions;
using Xceed.FileSystem.Threading;

namespace Xceed.FileSystem
{
  /// <summary>
  /// Because it derives from MarshalByRefObject, instances are passed across application-domain
  /// boundaries by reference. Subclasses supply the Do* members; the public members add argument
  /// checks, root-folder checks and exception translation around them.
  /// </summary>
  public abstract class FileSystemItem : MarshalByRefObject
  {
    #region Members

    /// <summary>
    /// These separators come from the library's own path helper rather than System.IO.
    /// HostedFullName uses FolderSeparator to join a hosted item's path onto its host file's name.
    /// </summary>
    public static readonly string FolderSeparator = Xceed.Utils.Paths.Path.DirectorySeparatorString;
    public static readonly string AltFolderSeparator = Xceed.Utils.Paths.Path.AltDirectorySeparatorString;

    #endregion Members

    protected FileSystemItem()
    {
      // Runs on every subclass construction, before the subclass constructor body, since base
      // constructors run first.
      Licenser.VerifyLicense();
    }

    #region Properties

    /// <summary>
    /// Builds a name that reaches through nested hosts. When HostFile is not null, the host's own
    /// HostedFullName is prefixed, which recurses up through hosts of hosts. For a host named H and
    /// FullName "x", the result is H + FolderSeparator + "x"; a FullName already starting with
    /// FolderSeparator gets no second separator.
    /// </summary>
    public virtual string HostedFullName
    {
      get
      {
        if( this.HostFile == null )
          return this.FullName;

        string absolutePath = this.FullName;

        if( !absolutePath.StartsWith( FolderSeparator ) )
          absolutePath = FolderSeparator + absolutePath;

        return ( this.HostFile.HostedFullName + absolutePath );
      }
    }

    public virtual AbstractFile HostFile
    {
      get
      {
        // Base items are hosted in no file, so HostedFullName falls back to FullName unless a
        // subclass overrides this.
        return null;
      }
    }

    public string Name
    {
      get
      {
        try
        {
          return this.DoName;
        }
        catch( Exception exception )
        {
          // PrepareException returns true to rethrow the original exception with its stack. False
          // means it replaced the exception with a FileSystemInternalException, which is thrown
          // instead; every wrapper in this class follows this pattern.
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }

      set
      {
        // Renaming through the property passes no events and no user data, which takes the fast
        // path in SetName.
        this.SetName( null, null, value );
      }
    }

    /// <summary>
    /// Validates the new name before touching the item, in this order: null; trailing whitespace
    /// trimmed, then empty; any primary or alternate separator; any of InvalidChars; and finally a
    /// root folder as the item. Only trailing whitespace is removed, so "  a " becomes "  a".
    /// </summary>
    public void SetName( FileSystemEvents events, object userData, string value )
    {
      if( value == null )
        throw new ArgumentNullException();

      value = value.TrimEnd();

      if( value.Length == 0 )
        throw new ArgumentException( "The new name is empty or contains only whitespace." );

      // By default InvalidChars comes from Path.GetInvalidPathChars, which does not include
      // separators, so they are rejected here separately.
      if( value.IndexOfAny( new char[] { Xceed.Utils.Paths.Path.DirectorySeparatorChar, Xceed.Utils.Paths.Path.AltDirectorySeparatorChar } ) != -1 )
        throw new ArgumentException( "The new name contains a path." );

      if( value.IndexOfAny( this.InvalidChars ) != -1 )
        throw new ArgumentException( "The new name contains invalid characters." );

      if( ( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) ) )
        throw new ItemIsRootFolderException( this );

      try
      {
        if( events == null )
        {
          // Avoid the overhead of using an AutoBatchUpdate and creating a session
          // if there are no FileSystemEvents.
          this.DoName = value;
        }
        else
        {
          FileSystemEventsSession session = events.CreateSession( this, userData );

          // Queues this item with no target. The single GetNextItemPair call advances the session
          // onto it; the returned pair is not needed because the item is already known.
          session.OnNewItemToProcess( this, null );
          session.GetNextItemPair( false );

          ItemExceptionAction exceptionAction;
          bool retry;
          // OnException chooses the outcome. Throw rethrows to the outer catch and Retry sets the
          // name again. Any other action leaves the loop without the rename, and the item is still
          // reported as completed.
          do
          {
            try
            {
              this.DoName = value;
              retry = false;
            }
            catch( Exception exception )
            {
              exceptionAction = session.OnException( exception );

              if( exceptionAction == ItemExceptionAction.Throw )
                throw;

              retry = ( exceptionAction == ItemExceptionAction.Retry );
            }
          }
          while( retry );

          session.OnItemCompleted();
        }
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    public string FullName
    {
      get
      {
        try
        {
          return this.DoFullName;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public bool HasAttributes
    {
      get
      {
        try
        {
          return this.DoHasAttributes;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public FileAttributes Attributes
    {
      get
      {
        // Items without attribute support report Directory for folders and Normal for anything
        // else, without calling DoAttributes. A root folder lands here because DoHasAttributes is
        // false for roots.
        if( this.HasAttributes == false )
        {
          if( this is AbstractFolder )
            return FileAttributes.Directory;
          else
            return FileAttributes.Normal;
        }

        try
        {
          return this.DoAttributes;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
      set
      {
        // Unlike the getter, which falls back to a default, writing to an item without attributes
        // is an error.
        if( this.HasAttributes == false )
          throw new FileSystemNotSupportedException( "This item does not support attributes.", this );

        try
        {
          // The write runs inside an AutoBatchUpdate scope on BatchUpdateable, which is the root
          // folder when it implements IBatchUpdateable.
          using( new AutoBatchUpdate( this.BatchUpdateable ) )
          {
            this.DoAttributes = value;
          }
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public bool HasCreationDateTime
    {
      get
      {
        try
        {
          return this.DoHasCreationDateTime;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public DateTime CreationDateTime
    {
      get
      {
        // Unsupported dates read as DateTime.MinValue rather than throwing. DoSetMetadata treats
        // that value as absent, so it is never copied to a target.
        if( this.HasCreationDateTime == false )
          return DateTime.MinValue;

        try
        {
          return this.DoCreationDateTime;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
      // Checks run in order: support, then read-only through the Attributes property, then the
      // EnsureDateIsValid hook, which does nothing in this class. Items without attributes report
      // Directory or Normal, so the read-only check never blocks them.
      set
      {
        if( this.HasCreationDateTime == false )
          throw new FileSystemNotSupportedException( "This item does not support a creation date and time.", this );

        if( ( this.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
          throw new ItemIsReadOnlyException( this );

        this.EnsureDateIsValid( value );

        try
        {
          using( new AutoBatchUpdate( this.BatchUpdateable ) )
          {
            this.DoCreationDateTime = value;
          }
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public bool HasLastWriteDateTime
    {
      get
      {
        try
        {
          return this.DoHasLastWriteDateTime;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public DateTime LastWriteDateTime
    {
      get
      {
        if( this.HasLastWriteDateTime == false )
          return DateTime.MinValue;

        try
        {
          return this.DoLastWriteDateTime;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
      // Same checks, in the same order, as the CreationDateTime setter.
      set
      {
        if( this.HasLastWriteDateTime == false )
          throw new FileSystemNotSupportedException( "This item does not support a last write date and time.", this );

        if( ( this.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
          throw new ItemIsReadOnlyException( this );

        this.EnsureDateIsValid( value );

        try
        {
          using( new AutoBatchUpdate( this.BatchUpdateable ) )
          {
            this.DoLastWriteDateTime = value;
          }
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public bool HasLastAccessDateTime
    {
      get
      {
        try
        {
          return this.DoHasLastAccessDateTime;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public DateTime LastAccessDateTime
    {
      get
      {
        if( this.HasLastAccessDateTime == false )
          return DateTime.MinValue;

        try
        {
          return this.DoLastAccessDateTime;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
      // Same checks, in the same order, as the CreationDateTime setter.
      set
      {
        if( this.HasLastAccessDateTime == false )
          throw new FileSystemNotSupportedException( "This item does not support a last access date and time.", this );

        if( ( this.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
          throw new ItemIsReadOnlyException( this );

        this.EnsureDateIsValid( value );

        try
        {
          using( new AutoBatchUpdate( this.BatchUpdateable ) )
          {
            this.DoLastAccessDateTime = value;
          }
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public AbstractFolder ParentFolder
    {
      get
      {
        // A root folder has no parent and yields null here without calling DoParentFolder; for any
        // other item the result comes from the subclass.
        if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
          return null;

        try
        {
          return this.DoParentFolder;
        }

        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public AbstractFolder RootFolder
    {
      get
      {
        // A root folder is its own root, so DoRootFolder is not consulted.
        if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
          return (AbstractFolder)this;

        try
        {
          return this.DoRootFolder;
        }
        catch( Exception exception )
        {
          if( FileSystemItem.PrepareException( this, ref exception ) )
            throw;

          throw exception;
        }
      }
    }

    public bool Exists
    {
      get
      {
        try
        {
          return this.DoExists;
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
    /// Passes FileSystemEvents.Empty, so the null check in the overload passes.
    /// </summary>
    public void Refresh()
    {
      this.Refresh( FileSystemEvents.Empty, null );
    }

    /// <summary>
    /// Queues this item alone, then drains every pair the session yields and calls DoRefresh on
    /// each current item with the session. No OnItemCompleted is raised and no retry is offered.
    /// </summary>
    public void Refresh( FileSystemEvents events, object userData )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );

        session.OnNewItemToProcess( this, null );

        ItemPair currentItemPair;
        do
        {
          currentItemPair = session.GetNextItemPair( false );
          if( currentItemPair != null )
            currentItemPair.current.DoRefresh( session );
        }
        while( currentItemPair != null );
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    /// <summary>
    /// Creates the item and all its child.
    /// </summary>
    public void Create()
    {
      this.Create( FileSystemEvents.Empty, null );
    }

    /// <summary>
    /// Creates the item and all its child.
    /// </summary>
    /// <param name="events">The event handler to use. A file system item can never raise any event for itself, always for its children.</param>
    /// <param name="userData">The user data to be passed to all events.</param>
    public void Create( FileSystemEvents events, object userData )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      // A root folder cannot be created. BuildListForCreate also throws if its walk up the parents
      // reaches a root.
      if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
        throw new ItemIsRootFolderException( this );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );

        // BuildAndListCreate queues the missing ancestors and this item, then creates them inside
        // one batch scope. OnCreated runs afterwards and is an empty hook in this class.
        this.BuildAndListCreate( session );
        this.OnCreated( session );
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    /// <summary>
    /// Drains the session, creating each pair's current item through ListCreateCore and raising
    /// OnItemCompleted after each one. BuildListForCreate queues the outermost missing ancestor
    /// first.
    /// </summary>
    protected virtual void ListCreate( FileSystemEventsSession session )
    {
      ItemPair currentItemPair;
      do
      {
        currentItemPair = session.GetNextItemPair( false );

        if( currentItemPair != null )
        {
          this.ListCreateCore( session, currentItemPair );

          session.OnItemCompleted();
        }
      }
      while( currentItemPair != null );
    }

    protected virtual void ListCreateCore( FileSystemEventsSession session, ItemPair currentItemPair )
    {
      // DoCreate failures are not retried here; they propagate to Create and its exception
      // handling.
      if( currentItemPair != null )
        currentItemPair.current.DoCreate( session );
    }

    protected virtual void OnCreated( FileSystemEventsSession session )
    {
    }

    /// <summary>
    /// Deletes the item and all its child.
    /// </summary>
    public void Delete()
    {
      this.Delete( FileSystemEvents.Empty, null );
    }

    /// <summary>
    /// Deletes the item and all its child.
    /// </summary>
    /// <param name="events">The event handler to use. A file system item can never raise any event for itself, always for its children.</param>
    /// <param name="userData">The user data to be passed to all events.</param>
    public void Delete( FileSystemEvents events, object userData )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
        throw new ItemIsRootFolderException( this );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );
        // The batch scope opens after the session exists and covers both the listing and the
        // deleting.
        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        {
          // Lists the item and everything below it (recursive, folders included, no filters) with
          // no destination, then deletes the items from that list.
          this.BuildList( session, null, false, true, true, new Filter[] { } );
          this.ListDelete( session );
        }
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    protected virtual void ListDelete( FileSystemEventsSession session )
    {
      ItemPair currentItemPair;
      do
      {
        currentItemPair = session.GetNextItemPair( false );

        if( currentItemPair != null )
        {
          this.ListDeleteCore( session, currentItemPair );

          session.OnItemCompleted();
        }
      }
      while( currentItemPair != null );
    }

    /// <summary>
    /// A folder that still holds items when its turn comes is skipped without error. A child whose
    /// failure was ignored therefore leaves its parent folders in place instead of aborting the
    /// whole delete. On failure, Throw rethrows, Retry repeats both the check and the delete, and
    /// any other action moves on.
    /// </summary>
    protected virtual void ListDeleteCore( FileSystemEventsSession session, ItemPair currentItemPair )
    {
      bool retry = false;
      do
      {
        try
        {
          bool canDelete = true;
          if( currentItemPair.current is AbstractFolder )
          {
            AbstractFolder currentFolder = (AbstractFolder)currentItemPair.current;

            // GetItems is called again on each attempt, so a retry checks the folder's contents
            // anew.
            if( ( currentFolder.GetItems( false ).Length != 0 ) )
              canDelete = false;
          }

          if( canDelete == true )
            currentItemPair.current.DoDelete( session );

          retry = false;
        }
        catch( Exception exceptionToProcess )
        {
          ItemExceptionAction action = session.OnException( exceptionToProcess );

          if( action == ItemExceptionAction.Throw )
            throw;

          retry = ( action == ItemExceptionAction.Retry );
        }
      }
      while( retry );
    }

    /// <summary>
    /// Copies the item and all its child into the specified folder.
    /// </summary>
    /// <remarks>
    /// If the item is a file, it will be copied directly into destinationFolder.
    /// If the item is a folder, a folder corresponding to it will be created
    /// in destinationFolder if none already exists and copied into it.
    /// </remarks>
    /// <param name="destinationFolder">The folder where the item is to be copied.</param>
    /// <param name="replaceExistingFiles">Whether or not to replace existing files.</param>
    public FileSystemItem CopyTo( AbstractFolder destinationFolder, bool replaceExistingFiles )
    {
      return this.CopyTo( FileSystemEvents.Empty, null, destinationFolder, replaceExistingFiles );
    }

    /// <summary>
    /// Copies the item and all its child into the specified folder.
    /// </summary>
    /// <remarks>
    /// If the item is a file, it will be copied directly into destinationFolder.
    /// If the item is a folder, a folder corresponding to it will be created
    /// in destinationFolder if none already exists and copied into it.
    /// </remarks>
    /// <param name="events">The event handler to use. A file system item can never raise any event for itself, always for its children.</param>
    /// <param name="userData">The user data to be passed to all events.</param>
    /// <param name="destinationFolder">The folder where the item is to be copied.</param>
    /// <param name="replaceExistingFiles">Whether or not to replace existing files.</param>
    public FileSystemItem CopyTo( FileSystemEvents events, object userData, AbstractFolder destinationFolder, bool replaceExistingFiles )
    {
      if( destinationFolder == null )
        throw new ArgumentNullException( "destinationFolder" );

      if( events == null )
        throw new ArgumentNullException( "events" );

      if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
        throw new ItemIsRootFolderException( this );

      try
      {
        // The session is created against destinationFolder itself, before the per-item destination
        // below is worked out. Both the source and the destination hooks run during its creation.
        FileSystemEventsSession session = this.CreateSession( events, userData, destinationFolder );

        // A folder is copied into a same-named child of destinationFolder, obtained with
        // GetFolder; a file goes straight into destinationFolder. For a source folder "docs" and a
        // destination "backup", the listing targets the "docs" child of "backup".
        FileSystemItem destination = ( this is AbstractFolder ) ? destinationFolder.GetFolder( this.Name ) : destinationFolder;
        this.BuildList( session, destination, true, true, true, new Filter[] { } );
        // Only the destination folder's batch scope is opened, unlike MoveTo, which opens scopes
        // on both source and destination.
        using( new AutoBatchUpdate( destinationFolder.BatchUpdateable, events, userData ) )
        {
          return this.ListCopyTo( session, replaceExistingFiles );
        }
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    /// <summary>
    /// Creates a session with this item as the source and lets both ends adjust it:
    /// OnSessionCreated on the source first, then OnSessionCreatedDestination on the destination.
    /// Both hooks are empty in this class.
    /// </summary>
    protected virtual FileSystemEventsSession CreateSession( FileSystemEvents events, object userData, FileSystemItem destination )
    {
      FileSystemEventsSession session = events.CreateSession( this, userData );

      this.OnSessionCreated( session, destination );
      destination.OnSessionCreatedDestination( session, this );

      return session;
    }

    protected virtual void OnSessionCreated( FileSystemEventsSession session, FileSystemItem destinationItem )
    {
    }

    protected virtual void OnSessionCreatedDestination( FileSystemEventsSession session, FileSystemItem sourceItem )
    {
    }

    /// <summary>
    /// Walks every pair, copying it inline or queueing it to the thread manager. It then finishes
    /// the inline folders and lets the manager process its queue. Returns the target of the first
    /// pair the session yields; a session that yields no pair is an internal error.
    /// </summary>
    protected virtual FileSystemItem ListCopyTo( FileSystemEventsSession session, bool replaceExistingFiles )
    {
      Xceed.FileSystem.Threading.IMultiThreadManager threadManager = session.MultiThreadManager;
      // "singleThreaded" is true only when the session has no thread manager. Then each pair
      // is copied inline and completed here. With a manager, pairs are only queued, and their
      // completion is not raised in this loop.
      bool singleThreaded = ( threadManager == null );

      // The first pair is kept because its target is the method's result.
      ItemPair firstItemPair = session.GetNextItemPair( singleThreaded, true );
      ItemPair currentItemPair = firstItemPair;
      // Inline, folders are only created in the loop; they get their properties after it,
      // innermost first, once their items are in place.
      System.Collections.Generic.List<ItemPair> folderPairs = new System.Collections.Generic.List<ItemPair>();

      while( currentItemPair != null )
      {
        this.ListCopyToCore( session, currentItemPair, replaceExistingFiles );

        if( singleThreaded == true )
        {
          session.OnItemCompleted();

          // Inserting at index 0 reverses the yield order: if pairs come as A and then A/B, the
          // list ends up as A/B, A.
          if( currentItemPair.current is AbstractFolder )
            folderPairs.Insert( 0, currentItemPair );
        }

        currentItemPair = session.GetNextItemPair( singleThreaded, true );
      }

      foreach( ItemPair folderPair in folderPairs )
      {
        bool retry = false;

        do
        {
          try
          {
            // A folder whose target does not exist is skipped rather than raising a second error.
            if( folderPair.target.Exists )
              folderPair.current.DoCopyTo( session, folderPair.target, replaceExistingFiles );

            retry = false;
          }
          catch( Exception exceptionToProcess )
          {
            // Unlike in the main loop, the failure is reported together with the folder pair it
            // belongs to.
            ItemExceptionAction action = session.OnException( exceptionToProcess, folderPair.current, folderPair.target );

            if( action == ItemExceptionAction.Throw )
              throw;

            retry = ( action == ItemExceptionAction.Retry );
          }
        }
        while( retry );
      }

      // With a manager, the queued items are handed to ProcessItems only after the loop.
      // folderPairs stays empty in that mode, so the folder pass above does nothing.
      if( threadManager != null )
        threadManager.ProcessItems( false );

      if( firstItemPair != null )
        return firstItemPair.target;

      throw new FileSystemInternalException( "The firstItemPair is null in ListCopyTo" );
    }

    /// <summary>
    /// Inline, a folder gets only DoCopyFolderTo with false as its last argument, while a file goes
    /// through DoCopyTo with the caller's replace flag. With a manager, the pair is wrapped in a
    /// file or folder multi-thread item and queued. Any other kind of item is an internal error,
    /// and that error still goes through OnException.
    /// </summary>
    protected virtual void ListCopyToCore( FileSystemEventsSession session, ItemPair currentItemPair, bool replaceExistingFiles )
    {
      Xceed.FileSystem.Threading.IMultiThreadManager threadManager = session.MultiThreadManager;
      bool canProcessCurrentItemPair = ( threadManager == null );

      bool retry = false;
      do
      {
        try
        {
          FileSystemItem currentItem = currentItemPair.current;
          FileSystemItem targetItem = currentItemPair.target;
          if( ( threadManager == null ) && ( currentItem is AbstractFolder ) )
          {
            ( ( AbstractFolder )currentItem ).DoCopyFolderTo( session, targetItem, false );
          }
          else if( threadManager == null )
          {
            currentItem.DoCopyTo( session, targetItem, replaceExistingFiles );
          }
          else
          {
            IMultiThreadItem multiThreadItem;
            if( currentItem is AbstractFile )
            {
              multiThreadItem = new AbstractFile.FileMultiThreadItem( session, currentItemPair, replaceExistingFiles );
            }
            else
            {
              if( currentItem is AbstractFolder )
              {
                multiThreadItem = new AbstractFolder.FolderMultiThreadItem( session, currentItemPair, replaceExistingFiles );
              }
              else
              {
                throw new FileSystemInternalException( currentItem );
              }
            }

            threadManager.QueueItem( multiThreadItem );
          }

          retry = false;
        }
        catch( Exception exceptionToProcess )
        {
          // Queued items are not undone here; the undo applies only when the copy ran inline in
          // this call.
          if( canProcessCurrentItemPair == true )
            session.OnUndoBytesProcessed();

          ItemExceptionAction action = session.OnException( exceptionToProcess );

          if( action == ItemExceptionAction.Throw )
            throw;

          retry = ( action == ItemExceptionAction.Retry );
        }
      }
      while( retry );

      // Raised once per inline file after the retry loop, whatever OnException chose, so retries
      // do not repeat it. Queued files do not get it here.
      if( ( threadManager == null ) && ( currentItemPair.current is AbstractFile ) )
        session.OnBytesCompleted();
    }

    /// <summary>
    /// Moves the item and all its child into the specified folder.
    /// </summary>
    /// <remarks>
    /// If the item is a file, it will be moved directly into destinationFolder.
    /// If the item is a folder, a folder corresponding to it will be created
    /// in destinationFolder if none already exists and moved into it.
    /// If a file or folder already exists in the destination, it will be
    /// overwritten.
    /// </remarks>
    /// <param name="destinationFolder">The folder where the item is to be moved.</param>
    /// <param name="replaceExistingFiles">Whether or not to replace existing files.</param>
    public FileSystemItem MoveTo( AbstractFolder destinationFolder, bool replaceExistingFiles )
    {
      return this.MoveTo( FileSystemEvents.Empty, null, destinationFolder, replaceExistingFiles );
    }

    /// <summary>
    /// Moves the item and all its child into the specified folder.
    /// </summary>
    /// <param name="events">The event handler to use. A file system item can never raise any event for itself, always for its children.</param>
    /// <param name="userData">The user data to be passed to all events.</param>
    /// <param name="destinationFolder">The folder where the item is to be moved.</param>
    /// <param name="replaceExistingFiles">Whether or not to replace existing files.</param>
    public FileSystemItem MoveTo( FileSystemEvents events, object userData, AbstractFolder destinationFolder, bool replaceExistingFiles )
    {
      if( destinationFolder == null )
        throw new ArgumentNullException( "destinationFolder" );

      if( events == null )
        throw new ArgumentNullException( "events" );

      if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
        throw new ItemIsRootFolderException( this );

      try
      {
        FileSystemEventsSession session = this.CreateSession( events, userData, destinationFolder );

        // As in CopyTo, a folder moves into a same-named child of destinationFolder and a file
        // moves into destinationFolder itself. Here the list is built with forward set to false,
        // unlike in CopyTo.
        FileSystemItem destination = ( this is AbstractFolder ) ? destinationFolder.GetFolder( this.Name ) : destinationFolder;
        this.BuildList( session, destination, false, true, true, new Filter[] { } );
        // Both the source and the destination batch scopes stay open for the whole move, with the
        // destination scope nested inside.
        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        {
          using( new AutoBatchUpdate( destinationFolder.BatchUpdateable, events, userData ) )
          {
            return this.ListMoveTo( session, replaceExistingFiles );
          }
        }
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    /// <summary>
    /// Processes each pair in turn and raises OnItemCompleted after each one, then returns the
    /// target of the last pair yielded. With no pairs it throws an internal error. GetNextItemPair
    /// is called with true here, whereas delete and create pass false.
    /// </summary>
    protected virtual FileSystemItem ListMoveTo( FileSystemEventsSession session, bool replaceExistingFiles )
    {
      ItemPair currentItemPair;
      ItemPair lastItemPair = null;
      do
      {
        currentItemPair = session.GetNextItemPair( true );

        if( currentItemPair != null )
        {
          lastItemPair = currentItemPair;

          this.ListMoveToCore( session, currentItemPair, replaceExistingFiles );

          session.OnItemCompleted();
        }
      }
      while( currentItemPair != null );

      if( lastItemPair != null )
        return lastItemPair.target;

      throw new FileSystemInternalException( "The lastItemPair is null in ListMoveTo" );
    }

    /// <summary>
    /// A move is a copy followed by a delete, and the default DoMoveTo reports a failed delete as
    /// ItemFailToDeleteException. Once that is seen, later retries call only DoDelete, because the
    /// copy already succeeded. Any failure from those retries is wrapped in a new
    /// ItemFailToDeleteException, so OnException keeps seeing a delete failure.
    /// </summary>
    protected virtual void ListMoveToCore( FileSystemEventsSession session, ItemPair currentItemPair, bool replaceExistingFiles )
    {
      if( currentItemPair != null )
      {
        bool retry = false;
        bool isDeletionFailure = false;
        do
        {
          try
          {
            if( isDeletionFailure == true )
            {
              currentItemPair.current.DoDelete( session );
            }
            else
            {
              currentItemPair.current.DoMoveTo( session, currentItemPair.target, replaceExistingFiles );
            }

            retry = false;
          }
          catch( Exception exceptionToProcess )
          {
            if( isDeletionFailure == true )
            {
              exceptionToProcess = new ItemFailToDeleteException( currentItemPair.current, exceptionToProcess );
            }
            else
            {
              isDeletionFailure = ( exceptionToProcess is ItemFailToDeleteException );
            }

            // Bytes are undone only when the copy part failed; a delete failure leaves the copied
            // bytes counted.
            if( isDeletionFailure == false )
              session.OnUndoBytesProcessed();

            ItemExceptionAction action = session.OnException( exceptionToProcess );

            if( action == ItemExceptionAction.Throw )
              throw;

            retry = ( action == ItemExceptionAction.Retry );
          }
        }
        while( retry );

        // BytesCompleted processing must be done outside the loop.
        if( currentItemPair.current is AbstractFile )
          session.OnBytesCompleted();
      }
    }

    /// <summary>
    /// Goes through FullName, so failures are translated as they are for that property.
    /// </summary>
    public override String ToString()
    {
      return this.FullName;
    }

    /// <summary>
    /// Internal shortcut. The overload checks that neither item is a root and that this item is not
    /// read-only.
    /// </summary>
    internal void ApplyPropertiesFrom( FileSystemItem sourceItem )
    {
      this.ApplyPropertiesFrom( FileSystemEvents.Empty, null, sourceItem );
    }

    /// <summary>
    /// Mirrors ApplyPropertiesTo from the target's side. The session is built on sourceItem, the
    /// pair is (sourceItem, this), and each target's DoApplyPropertiesFrom is called; that method
    /// does nothing in this class. No OnPropertiesApplied is raised here.
    /// </summary>
    internal void ApplyPropertiesFrom( FileSystemEvents events, object userData, FileSystemItem sourceItem )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      if( sourceItem == null )
        throw new ArgumentNullException( "sourceItem" );

      AbstractFolder folder = this as AbstractFolder;
      if( ( folder != null ) && ( folder.IsRoot ) )
        throw new ItemIsRootFolderException( this );

      folder = sourceItem as AbstractFolder;
      if( ( folder != null ) && ( folder.IsRoot ) )
        throw new ItemIsRootFolderException( sourceItem );

      // The read-only check happens once, up front, so a target that is already read-only blocks
      // the whole call.
      if( ( this.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
        throw new ItemIsReadOnlyException( this );

      try
      {
        FileSystemEventsSession session = events.CreateSession( sourceItem, userData );
        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        {
          session.OnNewItemToProcess( sourceItem, this );

          ItemPair currentItemPair;
          do
          {
            currentItemPair = session.GetNextItemPair( false );
            if( currentItemPair != null )
              currentItemPair.target.DoApplyPropertiesFrom( session, currentItemPair.current );
          }
          while( currentItemPair != null );
        }
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    public void ApplyPropertiesTo( FileSystemItem targetItem )
    {
      this.ApplyPropertiesTo( FileSystemEvents.Empty, null, targetItem );
    }

    /// <summary>
    /// Pairs this item with targetItem. For each pair the session yields, it calls
    /// DoApplyPropertiesTo on the source and raises OnPropertiesApplied. Only the target side is
    /// batched.
    /// </summary>
    public void ApplyPropertiesTo( FileSystemEvents events, object userData, FileSystemItem targetItem )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      if( targetItem == null )
        throw new ArgumentNullException( "targetItem" );

      if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
        throw new ItemIsRootFolderException( this );

      if( ( targetItem is AbstractFolder ) && ( ( (AbstractFolder)targetItem ).IsRoot ) )
        throw new ItemIsRootFolderException( targetItem );

      // Checked before any work, because a read-only target would make the date setters in
      // DoSetMetadata throw ItemIsReadOnlyException, which DoSetMetadata does not catch.
      if( ( targetItem.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
        throw new ItemIsReadOnlyException( targetItem );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );
        using( new AutoBatchUpdate( targetItem.BatchUpdateable, events, userData ) )
        {
          session.OnNewItemToProcess( this, targetItem );

          ItemPair currentItemPair;
          do
          {
            currentItemPair = session.GetNextItemPair( false );
            if( currentItemPair != null )
            {
              currentItemPair.current.DoApplyPropertiesTo( session, currentItemPair.target );
              session.OnPropertiesApplied();
            }
          }
          while( currentItemPair != null );
        }
      }
      catch( Exception exception )
      {
        if( FileSystemItem.PrepareException( this, ref exception ) )
          throw;

        throw exception;
      }
    }

    #endregion Methods

    #region Abstract Members

    /// <summary>
    /// The Do* members hold the subclass's real work. Exceptions thrown from them are translated by
    /// PrepareException in the public wrappers above.
    /// </summary>
    protected abstract string DoName
    {
      get;
      set;
    }

    protected abstract string DoFullName
    {
      get;
    }

    protected abstract FileAttributes DoAttributes
    {
      get;
      set;
    }

    protected abstract DateTime DoCreationDateTime
    {
      get;
      set;
    }

    protected abstract DateTime DoLastWriteDateTime
    {
      get;
      set;
    }

    protected abstract DateTime DoLastAccessDateTime
    {
      get;
      set;
    }

    protected abstract AbstractFolder DoParentFolder
    {
      get;
    }

    protected abstract AbstractFolder DoRootFolder
    {
      get;
    }

    protected abstract bool DoExists
    {
      get;
    }

    protected abstract void DoRefresh( FileSystemEventsSession session );

    /// <summary>
    /// Called for each pair by ListCreateCore and, since it is protected internal, reachable from
    /// other code in the assembly.
    /// </summary>
    protected internal abstract void DoCreate( FileSystemEventsSession session );

    protected internal abstract void DoDelete( FileSystemEventsSession session );

    /// <summary>
    /// Used by ListCopyToCore for inline files, by ListCopyTo to finish folders, and by the default
    /// DoMoveTo.
    /// </summary>
    protected abstract void DoCopyTo( FileSystemEventsSession session, FileSystemItem destination, bool replaceExistingFiles );

    /// <summary>
    /// Returns whether or not the specified target has the same content as the current item.
    /// </summary>
    /// <param name="target">The item to compare to.</param>
    /// <returns>True if the items are the same (content); false otherwise.</returns>
    /// <exception cref="FileSystemNotSupportedException">the specified target and/or myself does not support this method.</exception>
    public abstract bool IsSameAs( FileSystemItem target );

    protected abstract bool IsPathRooted( string path );

    /// <summary>
    /// Fills the session with the source/target pairs that the List* methods drain. Delete, CopyTo
    /// and MoveTo all pass true for recursive and includeFolders and an empty filter array. forward
    /// is true only for CopyTo, and destination is null only for Delete.
    /// </summary>
    protected internal abstract void BuildList( FileSystemEventsSession session, FileSystemItem destination, bool forward, bool recursive, bool includeFolders, Filter[] filters );

    #endregion Abstract Members

    #region Virtual Members

    /// <summary>
    /// Fills only the values this item supports and leaves the others as passed, which is null from
    /// DefaultMethodImplementations. extraMetadata is not touched here.
    /// </summary>
    protected virtual void DoGetMetadata( FileSystemEventsSession session, FileSystemItem targetItem, ref DateTime? creationDateTime, ref DateTime? lastWriteDateTime, ref DateTime? lastAccessDateTime, ref FileAttributes? attributes, ref object extraMetadata )
    {
      if( this.HasCreationDateTime )
        creationDateTime = this.CreationDateTime;

      if( this.HasLastWriteDateTime )
        lastWriteDateTime = this.LastWriteDateTime;

      if( this.HasLastAccessDateTime )
        lastAccessDateTime = this.LastAccessDateTime;

      if( this.HasAttributes )
        attributes = this.Attributes;
    }

    /// <summary>
    /// Writes dates before attributes, because once ReadOnly is set the date setters would throw
    /// ItemIsReadOnlyException. Null and DateTime.MinValue values are skipped.
    /// FileSystemNotSupportedException from a target lacking that property is swallowed, while
    /// other exceptions, such as a read-only target, propagate.
    /// </summary>
    protected virtual void DoSetMetadata( FileSystemEventsSession session, FileSystemItem sourceItem, DateTime? creationDateTime, DateTime? lastWriteDateTime, DateTime? lastAccessDateTime, FileAttributes? attributes, object extraMetadata )
    {
      if( creationDateTime.HasValue && ( creationDateTime.Value != DateTime.MinValue ) )
      {
        try
        {
          this.CreationDateTime = creationDateTime.Value;
        }
        catch( FileSystemNotSupportedException )
        {
        }
      }

      if( lastWriteDateTime.HasValue && ( lastWriteDateTime.Value != DateTime.MinValue ) )
      {
        try
        {
          this.LastWriteDateTime = lastWriteDateTime.Value;
        }
        catch( FileSystemNotSupportedException )
        {
        }
      }

      if( lastAccessDateTime.HasValue && ( lastAccessDateTime.Value != DateTime.MinValue ) )
      {
        try
        {
          this.LastAccessDateTime = lastAccessDateTime.Value;
        }
        catch( FileSystemNotSupportedException )
        {
        }
      }

      if( attributes.HasValue )
      {
        try
        {
          this.Attributes = attributes.Value;
        }
        catch( FileSystemNotSupportedException )
        {
        }
      }
    }

    /// <summary>
    /// SetName rejects a new name containing any of these characters; subclasses may override the
    /// set.
    /// </summary>
    protected virtual char[] InvalidChars
    {
       get
      {
        return Path.GetInvalidPathChars();
      }
    }

    /// <summary>
    /// Null when the root folder does not implement IBatchUpdateable; AutoBatchUpdate receives the
    /// value either way.
    /// </summary>
    protected virtual IBatchUpdateable BatchUpdateable
    {
      get
      {
        return this.RootFolder as IBatchUpdateable;
      }
    }

    /// <summary>
    /// By default root folders report no attributes and no dates. Their getters therefore return
    /// Directory or MinValue, and their setters throw FileSystemNotSupportedException.
    /// </summary>
    protected virtual bool DoHasAttributes
    {
      get
      {
        if ( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
          return false;

        return true;
      }
    }

    protected virtual bool DoHasCreationDateTime
    {
      get
      {
        if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
          return false;

        return true;
      }
    }

    protected virtual bool DoHasLastWriteDateTime
    {
      get
      {
        if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
          return false;

        return true;
      }
    }

    protected virtual bool DoHasLastAccessDateTime
    {
      get
      {
        if( ( this is AbstractFolder ) && ( ( (AbstractFolder)this ).IsRoot ) )
          return false;

        return true;
      }
    }

    /// <summary>
    /// Hook run by the three date setters after the support and read-only checks. It is empty here,
    /// so any DateTime is accepted.
    /// </summary>
    protected virtual void EnsureDateIsValid( DateTime value )
    {
    }

    /// <summary>
    /// Copies first, then deletes. The delete is skipped without error for a folder that still has
    /// items after the copy. A delete failure is wrapped in ItemFailToDeleteException so that
    /// ListMoveToCore can retry only the delete.
    /// </summary>
    protected virtual void DoMoveTo( FileSystemEventsSession session, FileSystemItem destination, bool replaceExistingFiles )
    {
      // Copy and exception handling

      this.DoCopyTo( session, destination, replaceExistingFiles );

      // Deletion and exception handling
      bool canDelete = true;

      if( this is AbstractFolder )
      {
        AbstractFolder folder = (AbstractFolder)this;
        if( folder.GetItems( false ).Length != 0 )
          canDelete = false;
      }

      if( canDelete == true )
      {
        try
        {
          this.DoDelete( session );
        }
        catch( Exception exceptionToUpdate )
        {
          throw new ItemFailToDeleteException( this, exceptionToUpdate );
        }
      }
    }

    /// <summary>
    /// Called by ApplyPropertiesFrom for each pair. It is empty, so unless a subclass overrides it
    /// that call changes nothing.
    /// </summary>
    protected virtual void DoApplyPropertiesFrom( FileSystemEventsSession session, FileSystemItem sourceItem )
    {
    }

    /// <summary>
    /// By default, standard metadata is copied from this item to the target through
    /// DefaultMethodImplementations.
    /// </summary>
    protected virtual void DoApplyPropertiesTo( FileSystemEventsSession session, FileSystemItem targetItem )
    {
      FileSystemItem.DefaultMethodImplementations.DoApplyPropertiesTo( session, this, targetItem );
    }

    /// <summary>
    /// Walks up from this item, prepending each item, until the next parent exists. The loop test
    /// looks at the parent, so this item is always queued even if it already exists. Creating a/b/c
    /// where only a exists gives [a/b, a/b/c]: c is added, the walk moves to b, which is missing
    /// and prepended, then to a, which exists and ends the loop. Reaching a root before an existing
    /// parent throws ItemIsRootFolderException.
    /// </summary>
    protected virtual void BuildListForCreate( FileSystemEventsSession session )
    {
      // Include the target
      System.Collections.Generic.List<FileSystemItem> fileSystemItems = new System.Collections.Generic.List<FileSystemItem>();
      FileSystemItem currentFileSystemItem = this;

      do
      {
        if( ( currentFileSystemItem is AbstractFolder ) && ( ( (AbstractFolder)currentFileSystemItem ).IsRoot ) )
          throw new ItemIsRootFolderException( "An attempt was made to create a root folder. If the root folder is a removable drive, make sure a disk is inserted.", currentFileSystemItem );

        fileSystemItems.Insert( 0, currentFileSystemItem );
        currentFileSystemItem = currentFileSystemItem.ParentFolder;
      }
      while( currentFileSystemItem.Exists == false );

      foreach( FileSystemItem processedFileSystemItem in fileSystemItems )
      {
        // We do not need to raise the second-level OnNewItemToProcess(...) in Create(...) since its only purpose
        // is to raise the Create event, and we are actually calling it here.
        session.OnNewItemToProcess( processedFileSystemItem, null );
      }
    }

    /// <summary>
    /// The batch scope takes its events and user data from the session, so listing and creating run
    /// under the same scope as the caller's session.
    /// </summary>
    internal void BuildAndListCreate( FileSystemEventsSession session )
    {
      using( new AutoBatchUpdate( this.BatchUpdateable, session.Events, session.UserData ) )
      {
        this.BuildListForCreate( session );
        this.ListCreate( session );
      }
    }

    #endregion Virtual Members

    #region Static Methods

    /// <summary>
    /// Decides how a caught exception leaves a public member. A FileSystemException gets this item
    /// if it names none and is rethrown as is. Any other exception is rethrown when
    /// IsPublicException accepts it, using the item's override, or ExceptionFilter when item is
    /// null. Anything else is replaced through the ref parameter by a FileSystemInternalException
    /// wrapping it, and the false result tells the caller to throw that replacement.
    /// </summary>
    protected static bool PrepareException( FileSystemItem item, ref Exception except )
    {
      bool canRethrow = true;

      FileSystemException fileSystemException = except as FileSystemException;

      if( fileSystemException != null )
      {
        // An item already set by an inner call is kept, so the exception names the innermost item.
        if( fileSystemException.Item == null )
          fileSystemException.Item = item;

        return canRethrow;
      }

      bool isPublicException = ( item != null ) ? item.IsPublicException( except ) : ExceptionFilter.IsPublicException( except );

      if( isPublicException == true )
        return canRethrow;

      canRethrow = false;
      except = new FileSystemInternalException( item, except );
      return canRethrow;
    }

    /// <summary>
    /// Subclasses can override this to change which non-file-system exceptions pass through
    /// untranslated.
    /// </summary>
    protected virtual bool IsPublicException( Exception exception )
    {
      return ExceptionFilter.IsPublicException( exception );
    }

    #endregion Static Methods

    #region Special Helper Methods

    internal static class DefaultMethodImplementations
    {
      /// <summary>
      /// Returns silently when either item is null. Otherwise it reads metadata from the source
      /// into nullable locals, then writes them to the target. Values the source does not support
      /// stay null and are skipped on the target.
      /// </summary>
      public static void DoApplyPropertiesTo( FileSystemEventsSession session, FileSystemItem sourceItem, FileSystemItem targetItem )
      {
        if( ( sourceItem == null ) || ( targetItem == null ) )
          return;

        FileAttributes? attributes = null;
        DateTime? creationDateTime = null;
        DateTime? lastWriteDateTime = null;
        DateTime? lastAccessDateTime = null;
        object extraMetadata = null;

        sourceItem.DoGetMetadata( session, targetItem, ref creationDateTime, ref lastWriteDateTime, ref lastAccessDateTime, ref attributes, ref extraMetadata );
        targetItem.DoSetMetadata( session, sourceItem, creationDateTime, lastWriteDateTime, lastAccessDateTime, attributes, extraMetadata );
      }
    }

    #endregion Special Helper Methods
  }
}
