/*
 * Tracks one file-system operation for its FileSystemEvents. It holds the source/target item pairs
 * still to process, the byte and item progression counters, and reusable argument objects that it
 * fills and hands to the events object. Callers add pairs with OnNewItemToProcess, which grows the
 * totals, then pull them with GetNextItemPair, which reports item progression and restarts the
 * per-file byte count. As work proceeds, callers report bytes, completions and exceptions. Each
 * raise is guarded by its Wants property, and the UserData a handler leaves in the arguments
 * carries into the next raise.
 */
#region Namespaces
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Xceed.Utils.Exceptions;
using Xceed.FileSystem.Threading;
#endregion Namespaces

namespace Xceed.FileSystem
{
  public class FileSystemEventsSession
  {
    #region Protected Fields

    /// <summary>
    /// Bytes of the file now being processed; reset and set to the file's size when a new file
    /// starts with byte progression.
    /// </summary>
    protected ProgressionInfo m_currentFileBytes;
    /// <summary>
    /// Bytes of every queued file: Total grows as pairs are added, Processed as bytes are reported
    /// or undone.
    /// </summary>
    protected ProgressionInfo m_allFilesBytes;
    /// <summary>
    /// Item counts: Total grows in OnNewItemToProcess, Processed in OnProcessingNewItem, and
    /// GetNextItemPair compares them before the final report; both change only when item
    /// progression or completion is wanted.
    /// </summary>
    protected ProgressionInfo m_allItems;

    /// <summary>
    /// These argument objects are created once and refilled for every raise, so a handler that
    /// keeps a reference sees it overwritten by the next raise.
    /// </summary>
    protected ScanningFolderEventArgs m_scanningFolderArgs;
    protected ByteProgressionEventArgs m_byteProgressionArgs;
    protected ItemProgressionEventArgs m_itemProgressionArgs;
    protected ItemExceptionEventArgs m_itemExceptionArgs;
    protected PathExceptionEventArgs m_pathExceptionArgs;
    protected ItemProcessingEventArgs m_addingItemToProcessEventArgs;
    protected ItemProcessingEventArgs m_propertiesAppliedEventArgs;

    /// <summary>
    /// Pending pairs in insertion order; used only while m_itemPairList is null.
    /// </summary>
    protected Queue<ItemPair> m_itemPairQueue = new Queue<ItemPair>();
    protected FileSystemItem m_currentItem;
    protected FileSystemItem m_targetItem;

    protected FileSystemEvents m_events;
    protected object m_sender;
    /// <summary>
    /// User data passed along the handlers: each raise writes it into the arguments and reads it
    /// back afterwards.
    /// </summary>
    protected object m_userData;

    // Multithreaded stuff
    protected SortedList<ItemPair, ItemPair> m_itemPairList;
    /// <summary>
    /// The comparer the sorted list was built with, kept so AssignComparer can refuse a different
    /// one.
    /// </summary>
    private IComparer<ItemPair> m_itemPairListComparer;
    IMultiThreadManager m_multiThreadManager;
    #endregion Protected Fields

    #region Constructors

    /// <summary>
    /// The byte progression arguments share m_currentFileBytes and m_allFilesBytes, so updating
    /// those counters changes what handlers see without reassigning the arguments.
    /// </summary>
    protected internal FileSystemEventsSession( FileSystemEvents events, object sender, object userData )
    {
      m_events = events;
      m_sender = sender;
      m_userData = userData;

      m_currentFileBytes = new ProgressionInfo();
      m_allFilesBytes = new ProgressionInfo();
      m_allItems = new ProgressionInfo();

      m_scanningFolderArgs = new ScanningFolderEventArgs();
      m_byteProgressionArgs = new ByteProgressionEventArgs( m_currentFileBytes, m_allFilesBytes );
      m_itemProgressionArgs = new ItemProgressionEventArgs( m_allItems );
      m_pathExceptionArgs = new PathExceptionEventArgs();
      m_itemExceptionArgs = new ItemExceptionEventArgs();
      m_addingItemToProcessEventArgs = new ItemProcessingEventArgs();
      m_propertiesAppliedEventArgs = new ItemProcessingEventArgs();
    }

    /// <summary>
    /// Leaves user data, counters and argument objects null, so the events object must return false
    /// from every Wants property that guards them.
    /// </summary>
    internal FileSystemEventsSession( FileSystemEvents events, object sender )
    {
      m_events = events;
      m_sender = sender;
    }

    /// <summary>
    /// Empties the pending pairs and drops the sorted list and its comparer, so a later
    /// AssignComparer may pick a new one; counters and user data are kept.
    /// </summary>
    internal void Reset()
    {
      m_itemPairQueue.Clear();
      m_itemPairList = null;
      m_itemPairListComparer = null;
    }
    #endregion Constructors

    #region Public Properties

    public FileSystemEvents Events
    {
      get
      {
        return m_events;
      }
    }
    
    public object UserData
    {
      get
      {
        return m_userData;
      }
    }

    public FileSystemItem CurrentItem
    {
      get
      {
        return m_currentItem;
      }
      set
      {
        m_currentItem = value;
      }
    }

    public FileSystemItem TargetItem
    {
      get
      {
        return m_targetItem;
      }
      set
      {
        m_targetItem = value;
      }
    }

    /// <summary>
    /// Checks whichever container is active: the sorted list once a comparer is assigned, otherwise
    /// the queue.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        if( m_itemPairList == null )
          return m_itemPairQueue.Count == 0;
        else
          return m_itemPairList.Count == 0;
      }
    }

    public ProgressionInfo AllFileBytes
    {
      get
      {
        return m_allFilesBytes;
      }
    }

    public IMultiThreadManager MultiThreadManager
    {
      get
      {
        return m_multiThreadManager;
      }
      set
      {
        m_multiThreadManager = value;
      }
    }
    #endregion Public Properties

    #region Public Methods

    public void OnScanningFolder( AbstractFolder currentFolder )
    {
      if( m_events.WantsScanningFolder )
      {
        m_scanningFolderArgs.CurrentItem = currentFolder;
        m_scanningFolderArgs.UserData = m_userData;

        try
        {
          m_events.OnScanningFolder( m_sender, m_scanningFolderArgs );
        }
        catch( Exception error )
        {
          // Any handler exception is wrapped in TargetInvocationException with the original as its
          // inner exception; every raise in this class wraps the same way.
          throw new TargetInvocationException( error );
        }

        m_userData = m_scanningFolderArgs.UserData;
      }
    }

    /// <summary>
    /// When both items are null nothing is queued, yet the item total still grows. A pair the
    /// handler excludes returns early and changes no total.
    /// </summary>
    public void OnNewItemToProcess( FileSystemItem currentItem, FileSystemItem targetItem )
    {
      bool excluded = false;

      if( ( currentItem != null )
          || ( targetItem != null ) )
      {
        if( m_events.WantsAddingItemToProcess )
        {
          m_addingItemToProcessEventArgs.CurrentItem = currentItem;
          m_addingItemToProcessEventArgs.TargetItem = targetItem;
          m_addingItemToProcessEventArgs.Excluded = false;
          m_addingItemToProcessEventArgs.UserData = m_userData;

          try
          {
            m_events.OnAddingItemToProcess( m_sender, m_addingItemToProcessEventArgs );
            // These 2 may have been changed in the event handler.

            currentItem = m_addingItemToProcessEventArgs.CurrentItem;
            // The handler may replace either item or exclude the pair, so the local values are
            // taken back from the arguments.
            targetItem = m_addingItemToProcessEventArgs.TargetItem;
            excluded = m_addingItemToProcessEventArgs.Excluded;
          }
          catch( Exception error )
          {
            throw new TargetInvocationException( error );
          }

          m_userData = m_addingItemToProcessEventArgs.UserData;
        }

        if( excluded )
        {
          return;
        }

        ItemPair itemPair = new ItemPair( currentItem, targetItem );

        if( m_itemPairList == null )
        {
          m_itemPairQueue.Enqueue( itemPair );
        }
        else
        {
          m_itemPairList.Add( itemPair, itemPair );
        }
      }

      if( m_events.WantsByteProgression )
      {
        long itemSize = this.GetItemSize( currentItem );
        // Only existing files add bytes, as GetItemSize returns 0 otherwise; for example, files of
        // 1000 and 500 bytes give a Total of 1500.
        if( itemSize > 0 )
          m_allFilesBytes.Total += itemSize;
      }

      // ItemCompletion is there to alert the user that the whole operation has completed,
      // and thus, that we do not want to display 100% progression if we are still within a Move.
      if( ( m_events.WantsItemProgression ) || ( m_events.WantsItemCompletion ) )
        m_allItems.Total++;
    }

    public void OnProcessingNewItem( FileSystemItem current, FileSystemItem target, bool raiseBytesProgression )
    {
      OnProcessingNewItem( current, target, raiseBytesProgression, m_byteProgressionArgs, m_currentFileBytes );
    }

    /// <summary>
    /// Sets the current and target items, raises item progression and then counts the item as
    /// processed. When byte progression is requested, it restarts the per-file counter at the
    /// file's size and raises a first byte report with Processed at 0. Callers may pass their own
    /// arguments and counter to track one file separately; null falls back to the shared ones.
    /// </summary>
    public void OnProcessingNewItem( FileSystemItem current, FileSystemItem target, bool raiseBytesProgression, ByteProgressionEventArgs byteProgressionArgs, ProgressionInfo currentFileBytes )
    {
      this.CurrentItem = current;
      this.TargetItem = target;

      // Raised before Processed is incremented, so with three items the handler sees 0, 1 and 2,
      // and OnCompletion later reports 3.
      if( m_events.WantsItemProgression )
      {
        m_itemProgressionArgs.CurrentItem = this.CurrentItem;
        m_itemProgressionArgs.TargetItem = this.TargetItem;
        m_itemProgressionArgs.UserData = m_userData;

        try
        {
          m_events.OnItemProgression( m_sender, m_itemProgressionArgs );
        }
        catch( Exception error )
        {
          throw new TargetInvocationException( error );
        }

        m_userData = m_itemProgressionArgs.UserData;
      }

      if( ( m_events.WantsItemProgression ) || ( m_events.WantsItemCompletion ) )
        m_allItems.Processed++;

      if( m_events.WantsByteProgression )
      {
        if( raiseBytesProgression )
        {
          if( byteProgressionArgs == null )
            byteProgressionArgs = m_byteProgressionArgs;

          if( currentFileBytes == null )
            currentFileBytes = m_currentFileBytes;

          byteProgressionArgs.CurrentItem = this.CurrentItem;
          byteProgressionArgs.TargetItem = this.TargetItem;
          // Clears the counter so the next or retried file starts from zero.
          currentFileBytes.Total = 0;
          currentFileBytes.Processed = 0;

          long itemSize = this.GetItemSize( current );

          if( itemSize > 0 )
            currentFileBytes.Total += itemSize;

          byteProgressionArgs.UserData = m_userData;

          try
          {
            m_events.OnByteProgression( m_sender, byteProgressionArgs );
          }
          catch( Exception error )
          {
            throw new TargetInvocationException( error );
          }

          m_userData = byteProgressionArgs.UserData;
        }
      }
    }

    public ItemPair GetNextItemPair( bool raiseBytesProgression )
    {
      return GetNextItemPair( true, raiseBytesProgression );
    }

    /// <summary>
    /// Returns null when no pair is left, after calling OnCompletion if every counted item was
    /// processed. Otherwise it takes the next pair, the lowest by comparer once sorting is active,
    /// and raises item events for it unless raiseEvents is false.
    /// </summary>
    public ItemPair GetNextItemPair( bool raiseEvents, bool raiseBytesProgression )
    {
      // Get the next item pair to process
      if( this.IsEmpty )
      {
        // A session without counters has m_allItems null; otherwise the equality check holds back
        // the final report while counted items remain, for example Total 3 and Processed 2.
        if( (m_allItems == null) || (m_allItems.Processed == m_allItems.Total) )
          OnCompletion();

        return null;
      }

      ItemPair pair = null;

      if( m_itemPairList == null )
      {
        pair = m_itemPairQueue.Dequeue();
      }
      else
      {
        // SortedList keeps its keys ordered by the comparer, so index 0 holds the smallest pair.
        pair = m_itemPairList.Values[ 0 ];
        m_itemPairList.RemoveAt( 0 );
      }

      // We only call OnProcessingNewItem if the session is for one execution of the operation.
      // If it is not the case, we will beget infinite recursion with the multithreaded
      // part of the Copy and Move operations, because otherwise every new generated pair
      // inside a Folder half of those operations would trigger another creation of a
      // MoveSession, endlessly.
      if( raiseEvents )
      {
        // Folders never start byte progression, whatever the caller asked.
        if( pair.current is AbstractFile )
          OnProcessingNewItem( pair.current, pair.target, raiseBytesProgression );
        else
          OnProcessingNewItem( pair.current, pair.target, false );
      }

      return pair;
    }

    /// <summary>
    /// Copies user data into the shared arguments around the call because the overload below raises
    /// without syncing it.
    /// </summary>
    public void OnBytesProcessed( long increment )
    {
      if( m_events.WantsByteProgression )
      {
        m_byteProgressionArgs.UserData = m_userData;
        OnBytesProcessed( m_byteProgressionArgs, increment );
        m_userData = m_byteProgressionArgs.UserData;
      }
    }

    /// <summary>
    /// Adds the increment to the file and overall counters but raises only when the file crosses a
    /// 0x10000-byte boundary or reaches 100 percent. For example, 60000 plus 10000 gives block 1
    /// instead of 0 and raises, while a further 1000 stays in block 1 and does not.
    /// </summary>
    public void OnBytesProcessed( ByteProgressionEventArgs byteProgressionArgs, long increment )
    {
      ProgressionInfo currentFileBytes = byteProgressionArgs.CurrentFileBytes;

      if( m_events.WantsByteProgression )
      {
        int oldIncrement = (int)( currentFileBytes.Processed / ( 0x10000 ) );
        currentFileBytes.Processed += increment;
        m_allFilesBytes.IncrementProcessed( increment );

        if( ((currentFileBytes.Processed / ( 0x10000 )) > oldIncrement )
          || ( currentFileBytes.Percent == 100 ) )
        {
          try
          {
            m_events.OnByteProgression( m_sender, byteProgressionArgs );
          }
          catch( Exception error )
          {
            throw new TargetInvocationException( error );
          }
        }
      }
    }

    public void OnBytesCompleted()
    {
      OnBytesCompleted( m_byteProgressionArgs );
    }

    /// <summary>
    /// Reports the bytes of the file not yet counted so both counters end at the file's Total; for
    /// example, Total 1000 and Processed 700 report 300. Nothing happens when Processed already
    /// reaches Total.
    /// </summary>
    public void OnBytesCompleted( ByteProgressionEventArgs byteProgressionArgs )
    {
      if( m_events.WantsByteProgression )
      {
        ProgressionInfo currentFileBytes = byteProgressionArgs.CurrentFileBytes;

        if( currentFileBytes.Total - currentFileBytes.Processed > 0 )
        {
          long increment = currentFileBytes.Total - currentFileBytes.Processed;
          OnBytesProcessed( byteProgressionArgs, increment );
        }
      }
    }

    public void OnItemCompleted()
    {
      OnItemCompleted( this.CurrentItem, this.TargetItem );
    }

    public void OnItemCompleted( FileSystemItem current, FileSystemItem target )
    {
      if( m_events.WantsItemCompletion )
      {
        m_itemProgressionArgs.CurrentItem = current;
        m_itemProgressionArgs.TargetItem = target;
        m_itemProgressionArgs.UserData = m_userData;

        try
        {
          m_events.OnItemCompletion( m_sender, m_itemProgressionArgs );
        }
        catch( Exception error )
        {
          throw new TargetInvocationException( error );
        }

        m_userData = m_itemProgressionArgs.UserData;
      }
    }

    public void OnUndoBytesProcessed()
    {
      OnUndoBytesProcessed( m_currentFileBytes );
    }

    /// <summary>
    /// Subtracts the file's processed bytes from the overall count when a file is rolled back, and
    /// resets its own count, so that a retry counts the file from zero.
    /// </summary>
    public void OnUndoBytesProcessed( ByteProgressionEventArgs byteProgressionArgs )
    {
      if( m_events.WantsByteProgression )
      {
        OnUndoBytesProcessed( byteProgressionArgs.CurrentFileBytes );
      }
    }

    /// <summary>
    /// Passes the file's processed count negated to the overall counter, then zeroes the file's
    /// count.
    /// </summary>
    public void OnUndoBytesProcessed( ProgressionInfo currentFileBytes )
    {
      if( m_events.WantsByteProgression )
      {
        m_allFilesBytes.IncrementProcessed( -currentFileBytes.Processed );
        currentFileBytes.Processed = 0;
      }
    }

    public ItemExceptionAction OnException( Exception except )
    {
      return OnException( except, this.CurrentItem, this.TargetItem );
    }

    /// <summary>
    /// Exceptions that are neither FileSystemException nor accepted by
    /// ExceptionFilter.IsPublicException are wrapped in FileSystemInternalException first. The
    /// handler starts from Abort. On Abort this throws the handler's replacement exception if it
    /// set one, or else the wrapper if one was made; an unwrapped original is not thrown here, and
    /// Abort is returned for the caller to act on. Without a handler, it throws the wrapper or
    /// returns Abort.
    /// </summary>
    public ItemExceptionAction OnException( Exception except, FileSystemItem currentItem, FileSystemItem targetItem )
    {
      Exception wrappedForwarded = null;

      if( ( ! ( except is FileSystemException ) )
        && ( ! ( ExceptionFilter.IsPublicException( except ) ) ) )
      {
        wrappedForwarded = new FileSystemInternalException( except );
        except = wrappedForwarded;
      }

      if( m_events.WantsItemException )
      {
        m_itemExceptionArgs.CurrentItem = currentItem;
        m_itemExceptionArgs.TargetItem = targetItem;
        m_itemExceptionArgs.Action = ItemExceptionAction.Abort;
        m_itemExceptionArgs.Exception = except;
        m_itemExceptionArgs.UserData = m_userData;

        try
        {
          m_events.OnItemException( m_sender, m_itemExceptionArgs );
        }
        catch( Exception error )
        {
          throw new TargetInvocationException( error );
        }

        m_userData = m_itemExceptionArgs.UserData;

        //An exception might have been modified, wrapped or overriden in the event handler.
        // If the application chose to abort the operation (which should happen in most case),
        // this checking will make sure that the correct exception is thrown.
        if( m_itemExceptionArgs.Action == ItemExceptionAction.Abort )
        {
          //The object references are equal unless replaced in the event handler.
          if( object.ReferenceEquals( except, m_itemExceptionArgs.Exception ) )
          {
            if( wrappedForwarded != null )
            {
              //Throw our wrapped exception if our wrapped exception was not changed.
              throw wrappedForwarded;
            }
          }
          else
          {
            //An exception was set in the event handler, which wrapped, modified or replaced the original.
            throw m_itemExceptionArgs.Exception;
          }
        }

        return m_itemExceptionArgs.Action;
      }
      else
      {
        if( wrappedForwarded != null )
        {
          //We must throw our wrapped exception on abort, if we do not call the event handler.
          throw wrappedForwarded;
        }

        //We not call the handler, but return Abort action.
        return ItemExceptionAction.Abort;
      }
    }

    /// <summary>
    /// Uses the same wrapping as OnException, and the handler may also rewrite path, which is
    /// written back through the ref parameter. Unlike OnException, an exception the handler sets in
    /// the arguments is not read back; on Abort only the wrapper, if one was made, is thrown here.
    /// </summary>
    public ItemExceptionAction OnPathException( Exception exception, Type targetType, ref string path )
    {
      ItemExceptionAction action = ItemExceptionAction.Abort;
      Exception wrappedForwarded = null;

      if( ( ! ( exception is FileSystemException ) )
        && ( ! ( ExceptionFilter.IsPublicException( exception ) ) ) )
      {
        wrappedForwarded = new FileSystemInternalException( exception );
        exception = wrappedForwarded;
      }

      if( m_events.WantsPathException )
      {
        m_pathExceptionArgs.CurrentItem = this.CurrentItem;
        m_pathExceptionArgs.TargetItem = this.TargetItem;
        m_pathExceptionArgs.Action = ItemExceptionAction.Abort;
        m_pathExceptionArgs.Path = path;
        m_pathExceptionArgs.FileSystemType = targetType;
        m_pathExceptionArgs.Exception = exception;
        m_pathExceptionArgs.UserData = m_userData;

        try
        {
          m_events.OnPathException( m_sender, m_pathExceptionArgs );
        }
        catch( Exception error )
        {
          throw new TargetInvocationException( error );
        }

        m_userData = m_pathExceptionArgs.UserData;
        path = m_pathExceptionArgs.Path;
        action = m_pathExceptionArgs.Action;
      }

      if( action == ItemExceptionAction.Abort )
      {
        if( wrappedForwarded != null )
        {
          throw wrappedForwarded;
        }
      }

      return action;
    }

    public void OnPropertiesApplied()
    {
      if( m_events.WantsPropertiesAppliedToItem )
      {
        m_propertiesAppliedEventArgs.CurrentItem = this.CurrentItem;
        m_propertiesAppliedEventArgs.TargetItem = this.TargetItem;
        m_propertiesAppliedEventArgs.Excluded = false;
        m_propertiesAppliedEventArgs.UserData = m_userData;

        try
        {
          m_events.OnPropertiesAppliedToItem( m_sender, m_propertiesAppliedEventArgs );
        }
        catch( Exception error )
        {
          throw new TargetInvocationException( error );
        }

        m_userData = m_propertiesAppliedEventArgs.UserData;
      }
    }

    /// <summary>
    /// Repeats the item progression raise with the last item's arguments so the handler sees
    /// Processed at the final count, then clears the items in the shared arguments. Nothing is
    /// raised if no item was processed.
    /// </summary>
    public void OnCompletion()
    {
      // If we want to warn in hindsight about item progression, we must report an event about the last element processed.
      if( ( m_events.WantsItemProgression ) && ( m_itemProgressionArgs.AllItems.Processed > 0 ) )
      {
        m_itemProgressionArgs.UserData = m_userData;

        try
        {
          m_events.OnItemProgression( m_sender, m_itemProgressionArgs );
        }
        catch( Exception error )
        {
          throw new TargetInvocationException( error );
        }

        m_itemProgressionArgs.CurrentItem = null;
        m_itemProgressionArgs.TargetItem = null;
        m_userData = m_itemProgressionArgs.UserData;
      }
    }

    /// <summary>
    /// On the first call, creates the SortedList, moves every queued pair into it and returns true;
    /// later calls with the same comparer instance return false, and a different instance throws.
    /// SortedList.Add throws ArgumentException for a key the comparer rates equal to an existing
    /// one, so the comparer must tell every pair apart.
    /// </summary>
    public bool AssignComparer( IComparer<ItemPair> comparer )
    {
      if( comparer == null )
        throw new ArgumentNullException( "comparer" );

      // 1) If already using a SortedList...
      if( m_itemPairList != null )
      {
        // Compares references, so an equal but separate comparer instance is rejected.
        if( m_itemPairListComparer != comparer )
          throw new FileSystemInternalException( "Already using a different comparer." );

        return false;
      }

      // 2) If the first comparer is assigned...
      // Will create the SortedList and dump the queue into it, in a sorted manner
      m_itemPairList = new SortedList<ItemPair, ItemPair>( comparer );
      m_itemPairListComparer = comparer;

      while( m_itemPairQueue.Count > 0 )
      {
        ItemPair itemPair = m_itemPairQueue.Dequeue();
        m_itemPairList.Add( itemPair, itemPair );
      }

      return true;
    }

    /// <summary>
    /// Gives a caller its own per-file counter and arguments that share the overall byte counter,
    /// for the overloads that accept them; returns null when byte progression is not wanted.
    /// </summary>
    public ByteProgressionEventArgs CreateByteProgressionEventArgs()
    {
      ByteProgressionEventArgs byteProgressionArgs = null;

      if( m_events.WantsByteProgression )
      {
        ProgressionInfo currentFileBytes = new ProgressionInfo();

        byteProgressionArgs = new ByteProgressionEventArgs( currentFileBytes, m_allFilesBytes );
        byteProgressionArgs.UserData = m_userData;
      }

      return byteProgressionArgs;
    }
    #endregion Public Methods

    #region Protected Methods
    /// <summary>
    /// Only an existing AbstractFile has a size; folders, null and missing files count as 0.
    /// </summary>
    protected virtual long GetItemSize( FileSystemItem item )
    {
      long result = 0;

      AbstractFile file = item as AbstractFile;

      if( ( file != null ) && ( file.Exists ) )
      {
        result = file.Size;
      }
      return result;
    }
    #endregion Protected Methods
  }
}
