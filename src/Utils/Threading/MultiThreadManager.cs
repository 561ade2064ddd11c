using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xceed.FileSystem.Threading;
using System.Diagnostics;

#if NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )

namespace Xceed.Utils.Threading
{
class MultiThreadManager : IDisposable
{
  public const int MaxThreads = 32;
  private const int MaxWaitObjects = 64; // ( MaxThreads * 2 )
  public const int MinMemoryPerThread = 64 * 1024;
  public const int DefaultMemoryPerThread = 32 * 1024 * 1024;
  public const int MaxMemoryPerThread = 1024 * 1024 * 1024;

  private const int BlockSize = 64 * 1024;  

  private ConcurrentQueue<IMultiThreadItem> m_items;

  private object m_setupItemsLock;

  private object m_completeItemslock;

  protected int NumThreadsInternal;

  protected int MemoryPerThreadInternal;

  private bool m_allowTempFiles;

  public MultiThreadManager()
    : this( 0, 0 )
  {
  }

  public MultiThreadManager( int numThreads, int memoryPerThread )
  {
    numThreads = ComputeEffectiveNumThreads( numThreads );
    memoryPerThread = ComputeEffectiveMemoryPerThread( numThreads, memoryPerThread );

    this.NumThreadsInternal = numThreads;
    this.MemoryPerThreadInternal = memoryPerThread;

    Initialize();
  }

  private void Initialize()
  {
    this.m_setupItemsLock = new object();
    this.m_completeItemslock = new object();
    m_items = new ConcurrentQueue<IMultiThreadItem>();
    m_allowTempFiles = true;
  }

  ~MultiThreadManager()
  {
    this.Dispose( false );
  }

  public void Dispose()
  {
    this.Dispose( true );
    GC.SuppressFinalize( this );
  }

  protected virtual void Dispose( bool explicitDispose )
  {
    if( explicitDispose )
    {
      if( threads != null )
      {
        threads.Dispose();
      }
    
      if( refs != null )
      {
        refs.Dispose();
      }

      if( memManager != null )
      {
        memManager.Dispose();
      }
    }

    refs = null;
    threads = null;
    memManager = null;
    m_items = null;
  }


  public int NumThreads
  {
    get
    {
      return this.NumThreadsInternal;
    }
  }

  public int MemoryPerThread
  {
    get
    {
      return this.MemoryPerThreadInternal;
    }
  }

  public bool AllowTempFiles
  {
    get
    {
      return m_allowTempFiles;
    }
    set
    {
      m_allowTempFiles = value;
    }
  }

  public void Start()
  {
    memManager = new CMemBlockManagerMt( (uint)BlockSize );
    refs = new CMemRefs( memManager );

    threads = new DisposableListContainer<CThreadInfo>();

    compressingCompletedEvents = new List<WaitHandle>();
    threadIndices = new List<int>();

    compressingCompletedEvents.Add( memManager.OutOfMemoryEvent );
    memManager.AllocateSpaceAlways( checked( (uint)(
      this.NumThreadsInternal * ( this.MemoryPerThreadInternal / BlockSize ) ) ), 0 );

    for( int i = 0; i < this.NumThreadsInternal; i++ )
    {
      threads.List.Add( new CThreadInfo() ); 
    }

    for( int i = 0; i < this.NumThreadsInternal; i++ )
    {
      CThreadInfo info = threads.List[ i ];

      info.CreateEvents();
      info.OutStreamSpec = new COutMemStream( memManager );
      info.OutStreamSpec.CreateEvents();
      info.OutStream = info.OutStreamSpec;
      info.IsFree = true;

      info.CreateThread();
    }

    mtItemIndex = 1;
    itemIndex = 0;
  }

  public static int ComputeEffectiveNumThreads()
  {
    return ComputeEffectiveNumThreads( MultiThreadManager.MaxThreads );
  }

  public static int ComputeEffectiveNumThreads( int numThreads )
  {
    int processors = System.Environment.ProcessorCount;
    if( numThreads < 1 )
      numThreads = processors;
    if( numThreads > MultiThreadManager.MaxThreads )
      numThreads = MultiThreadManager.MaxThreads;
    if( numThreads > MultiThreadManager.MaxWaitObjects )
      numThreads = MultiThreadManager.MaxWaitObjects;

    return numThreads;
  }

  public static int ComputeEffectiveMemoryPerThread( int numThreads, int memoryPerThread )
  {
    if( memoryPerThread <= 0 )
      memoryPerThread = MultiThreadManager.DefaultMemoryPerThread;
    else if( memoryPerThread < MultiThreadManager.MinMemoryPerThread )
      memoryPerThread = MultiThreadManager.MinMemoryPerThread;
    else if( memoryPerThread > MultiThreadManager.MaxMemoryPerThread )
      memoryPerThread = MultiThreadManager.MaxMemoryPerThread;

    ulong maxTotalMemory = (ulong) Int32.MaxValue;
    ulong threadMemory = (ulong) memoryPerThread;
    ulong threadCount = (ulong) numThreads;

    if( ( threadMemory * threadCount ) > maxTotalMemory)
      memoryPerThread = (int)( maxTotalMemory / threadCount );
    return memoryPerThread;
  }

  public void QueueItem( IMultiThreadItem item )
  {
    if( m_items == null )
      throw new ObjectDisposedException("MultiThreadManager");

    m_items.Enqueue( item );
  }

  public void ProcessItems( bool wait )
  {
    if( m_items == null )
      throw new ObjectDisposedException("MultiThreadManager");

    if ( !wait && this.m_items.IsEmpty)
      return;
 
    do
    {
      lock( m_setupItemsLock )
      {    
        if( ( !this.m_items.IsEmpty ) && ( threadIndices.Count < NumThreadsInternal ) && this.CanSetupNextItem() )
        {
          IMultiThreadItem item = null;

          int i;
          for( i = 0; i < NumThreadsInternal; i++ )
          {
            CThreadInfo info = threads.List[ i ];

            if( info.IsFree )
            {
              bool tryAgain;
              this.m_items.TryDequeue(out item);
              if( !item.CanBeProcessed() )
              {
                // Processed in place, on this thread, in its turn: no item runs, and the buffered
                // ones, all older, are written first. The free thread's stream writes straight to
                // the destination, if the item has one.
                while( this.WriteBufferedCompletedItem( this.refs.RefsList.FirstOrDefault(), this.refs.RefsIndexes.FirstOrDefault() ) )
                {
                }

                tryAgain = false;
                do
                {
                  try
                  {
                    info.OutStreamSpec.Init();
                    item.Setup( info.OutStreamSpec );
                    Exception exception = null;
                    try
                    {
                      Stream destination = item.OpenPhysicalDestination();
                      if( destination != null )
                      {
                        info.OutStreamSpec.SetSeqOutStream( new GenericSequentialWriteStream( destination ) );
                        info.OutStreamSpec.WriteToRealStream();
                      }
                      item.Process( out exception );
                    }
                    catch( Exception ex )
                    {
                      exception = ex;
                    }
                    finally
                    {
                      item.ProcessEnded( exception );
                      info.OutStreamSpec.ReleaseOutStream();
                    }
                    item.Complete( ( exception == null ), exception );
                    tryAgain = false; 
                  }
                  catch( Exception ex )
                  {
                    MultiThreadExceptionAction action = item.OnException( ex );
                    if( action == MultiThreadExceptionAction.ThrowException )
                     throw;

                    tryAgain = ( action == MultiThreadExceptionAction.RetryFromStart );
                  }
                }
                while( tryAgain );
                break; // was a non-compressing item, no need to move data to thread buffer
              }
              
              tryAgain = false;
              do
              {
                try
                {
                  info.OutStreamSpec.Init();
                  if( m_setupBlockReserved )
                  {
                    info.OutStreamSpec.AddReservedBlock();
                    m_setupBlockReserved = false;
                  }
                  item.Setup( info.OutStreamSpec );
                  tryAgain = false;
                }
                catch( Exception ex )
                {
                  MultiThreadExceptionAction action = item.OnException( ex );

                  if( action == MultiThreadExceptionAction.ThrowException )
                   throw;

                  if( action == MultiThreadExceptionAction.RetryFromEnd )
                  {
                    tryAgain = true;
                    break;
                  }

                  tryAgain = ( action == MultiThreadExceptionAction.RetryFromStart );
                }
              }
              while( tryAgain );

              if( tryAgain )
              {
                item.Reset();
                QueueItem( item );
                break; // breaks the for!
              }

              info.IsFree = false;
              info.Item = item;

              info.UpdateIndex = mtItemIndex;
              compressingCompletedEvents.Add( info.CompressionCompletedEvent );
              threadIndices.Add( i );
              info.CompressEvent.Set();

              mtItemIndex++;

              if( mtItemIndex == 0 )
                throw new OverflowException("item count has wrapped back to 0");

              break; // breaks the for!            
            }
          } // for
        
          if( i < NumThreadsInternal )
          {
            item = null;

            itemIndex = checked( itemIndex + 1 );
            continue;
          }

          string displayName = ( item != null ) ? item.DisplayName : "<unknown>";
          string message = string.Format( "{0}: MultiThreadManager.ProcessItems() logic error. Could not find a thread to process item {1} while {2} of {3} threads used",
            Thread.CurrentThread.ManagedThreadId, displayName, threadIndices.Count, this.NumThreadsInternal );
          throw new InvalidOperationException( message );
        }
      }

      lock( m_completeItemslock )
      {        
        // write ahead

        while( this.WriteBufferedCompletedItem( this.refs.RefsList.FirstOrDefault(), this.refs.RefsIndexes.FirstOrDefault() ) )
        {
        }

        if( threadIndices.Count > 0 )
        {
          int index = threadIndices[ 0 ];
          CThreadInfo info = threads.List[ index ];

          if( !info.OutStreamSpec.WasUnlockEventSent() )
          {
            IMultiThreadItem item = info.Item;
            Stream stream = item.OpenPhysicalDestination();
            this.leadThreadDirectWrite = true;
            ISequentialWriteStream seqStream = new GenericSequentialWriteStream( stream );
            info.OutStreamSpec.SetSeqOutStream( seqStream );
            info.OutStreamSpec.SetRealStreamMode();
          }
        }

        if( ( !wait ) || ( threadIndices.Count == 0 ) )
        {
          // With no item running there is nothing to wait for; queued items are set up next.
          if( ( !this.HasBufferedItems() ) && ( ( !wait ) || ( this.m_items.IsEmpty ) ) )
            break;
        }
        else
        {
          int i = WaitHandle.WaitAny( compressingCompletedEvents.ToArray() );
          i = checked ( i - 1 );

          bool tryAgain = true;

          if( i < 0 )
          {            
            // out of memory event

            if ( this.m_allowTempFiles && !memManager.NumFreeBlocksThresholdMet)
            {
              // remove some buffered items from memory
              while ( this.HasBufferedItems() )
              {
                UInt64 indexNumber = this.refs.RefsIndexes[ 0 ];
                CMemBlocks2 memBlocks2 = this.refs.Refs[ indexNumber ];
                if ( !this.WriteBufferedCompletedItem( memBlocks2, indexNumber ) )
                  break;
              }
            }
          }
          else
          {
            int index = threadIndices[ i ];
            CThreadInfo info = threads.List[ index ];
            info.IsFree = true;
            threadIndices.RemoveAt( i );
            compressingCompletedEvents.RemoveAt( checked( i + 1 ) );
                               
            IMultiThreadItem item = info.Item;
            Exception exception = item.Exception;

            if( i == 0 )
            {
              if( exception == null )
              {
                info.OutStreamSpec.WriteToRealStream();
              }
              info.OutStreamSpec.ReleaseOutStream();
              this.leadThreadDirectWrite = false;

              tryAgain = false;
              try
              {
                item.Complete( ( exception == null ), exception );
                tryAgain = false;
              }
              catch( Exception ex )
              {
                MultiThreadExceptionAction action = item.OnException( ex );
                if( action == MultiThreadExceptionAction.ThrowException )
                  throw;

                tryAgain = ( action == MultiThreadExceptionAction.RetryFromStart );
              }

              if( tryAgain )
              {
                item.Reset();
                QueueItem( item );
              }
            }
            else
            {
              // buffer the item
              CMemBlocks2 memd = new CMemBlocks2();
              this.refs.Refs.Add( info.UpdateIndex, memd );
              info.OutStreamSpec.DetachData( memd );
              info.OutStreamSpec.ReleaseOutStream();
              memd.Defined = true;
              memd.Item = item;
            }           
          }          
        }
      }

      // write ahead at the next iteration
    } while ( this.HasWork() );
  }

  private bool CanSetupNextItem()
  {
    IMultiThreadItem item;
    if( !this.m_items.TryPeek( out item ) )
      return true;

    if( !item.CanBeProcessed() )
      return ( threadIndices.Count == 0 );

    // What an item writes while it is set up, on this thread, goes to a block taken here without
    // waiting: only this thread frees the memory that the other items hold.
    if( !m_setupBlockReserved )
      m_setupBlockReserved = memManager.Semaphore.WaitOne( 0 );

    return m_setupBlockReserved;
  }

  private bool HasWork()
  {
    return ( this.HasThreads() || this.HasBufferedItems() );
  }
 
  private bool HasThreads()
  {
    return ( ( !m_items.IsEmpty ) || ( threadIndices.Count > 0  ) );
  }

  private bool HasBufferedItems()
  {
    return ( this.refs.RefsList.Count > 0 );
  }

  CMemBlockManagerMt memManager;
  CMemRefs refs;

  DisposableListContainer<CThreadInfo> threads;

  List<WaitHandle> compressingCompletedEvents;
  List<int> threadIndices;

  UInt64 mtItemIndex;
  uint itemIndex;

  bool leadThreadDirectWrite = false;

  bool m_setupBlockReserved;

  private bool WriteBufferedCompletedItem( CMemBlocks2 memRef, UInt64 memRefIndexNumber )
  {
    // An item is written only once every item queued before it is written: none may still run.
    bool doWrite = ( ( memRef != null ) && ( memRef.Defined) && ( !this.leadThreadDirectWrite )
      && ( ( threadIndices.Count == 0 ) || ( memRefIndexNumber < threads.List[ threadIndices[ 0 ] ].UpdateIndex ) ) );

    if( doWrite )
    {
      this.refs.Refs.Remove( memRefIndexNumber );

      IMultiThreadItem item = memRef.Item;
      Exception exception = item.Exception;
      if( exception == null )
      {
        using ( Stream realStream = item.OpenPhysicalDestination() )
        {          
          ISequentialWriteStream seqStream = new GenericSequentialWriteStream( realStream );
          memRef.WriteToStream( memManager, memManager.GetBlockSize(), seqStream );
        }
      }

      memRef.FreeOpt( memManager );
      memRef.Item = null;

      bool tryAgain = false;
      try
      {
        item.Complete( exception == null, exception );
        tryAgain = false;
      }
      catch( Exception ex )
      {
        MultiThreadExceptionAction action = item.OnException( ex );
        if( action == MultiThreadExceptionAction.ThrowException )
          throw;

        tryAgain = ( action == MultiThreadExceptionAction.RetryFromStart );
      }

      if( tryAgain )
      {
        item.Reset();
        QueueItem( item );
      }
    }

    return doWrite;
  }
}

}

#endif // NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )
