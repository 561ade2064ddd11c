/*
 * Wraps a MultiThreadManager, started at construction, behind IMultiThreadManager and adds
 * reference counting for update sessions. Releasing the last reference triggers a blocking
 * ProcessItems. A lock-guarded flag lets only one caller at a time run that blocking wait.
 */
using System;

using Xceed.FileSystem;
using Xceed.FileSystem.Threading;
using Xceed.Utils.Threading;

namespace Xceed.Zip
{
  public class ZipMultiThreadManager : IMultiThreadManager, IDisposable
  {
    #region Constructors

    public ZipMultiThreadManager()
      : this( -1 )
    {
    }

    public ZipMultiThreadManager( int numThreads )
      : this( numThreads, 0 )
    {
    }

    /// <summary>
    /// The inner manager is started here, so each instance holds a running manager until it is
    /// disposed.
    /// </summary>
    public ZipMultiThreadManager( int numThreads, int memoryPerThread )
    {
      m_lock = new object();

      m_multiThreadManager = new MultiThreadManager( numThreads, memoryPerThread );
      m_multiThreadManager.Start();
    }

    #endregion Constructors

    #region Destructor

    ~ZipMultiThreadManager()
    {
      this.Dispose( false );
    }

    #endregion Destructor

    #region Public Methods

    public void Dispose()
    {
      this.Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Only an explicit Dispose disposes the inner manager; from the finalizer it is just dropped,
    /// because it may already have been finalized.
    /// </summary>
    protected virtual void Dispose( bool explicitDispose )
    {
      if( ( explicitDispose ) && ( m_multiThreadManager != null ) )
      {
        m_multiThreadManager.Dispose();
      }

      m_multiThreadManager = null;
    }

    #endregion

    #region IMultiThreadManager Members

    public int NumThreads
    {
      get
      {
        return m_multiThreadManager.NumThreads;
      }
    }

    public int MemoryPerThread
    {
      get
      {
        return m_multiThreadManager.MemoryPerThread;
      }
    }

    public bool AllowTempFiles
    {
      get
      {
        return m_multiThreadManager.AllowTempFiles;
      }
      set
      {
        m_multiThreadManager.AllowTempFiles = value;
      }
    }

    #endregion

    #region Internal Methods

    internal void BeginUpdate()
    {
      this.BeginUpdate( null, null );
    }

    /// <summary>
    /// The events and user data are ignored; a session is only a reference count.
    /// </summary>
    internal void BeginUpdate( FileSystemEvents events, object userData )
    {
      this.AddReference();
    }

    internal void EndUpdate()
    {
      this.EndUpdate( null, null );
    }

    internal void EndUpdate( FileSystemEvents events, object userData )
    {
      this.ReleaseReference();
    }

    #endregion

    #region IMultiThreadManager Members

    public void QueueItem( IMultiThreadItem item )
    {
      m_multiThreadManager.QueueItem( item );
    }

    /// <summary>
    /// With wait false the call passes straight through. With wait true, the first caller sets
    /// m_waiting and blocks. A second caller arriving meanwhile sees the flag and returns at once,
    /// neither waiting nor processing.
    /// </summary>
    public void ProcessItems( bool wait )
    {
      if( wait )
      {
        bool isWaiting;
        lock( m_lock )
        {
          isWaiting = m_waiting;
          m_waiting = true;
        }

        // The flag is cleared when the blocking run ends, even if it throws.
        if( !isWaiting )
        {
          try
          {
            m_multiThreadManager.ProcessItems( true );
          }
          finally
          {
            lock( m_lock )
            {
              m_waiting = false;
            }
          }
        }
      }
      else
      {
        m_multiThreadManager.ProcessItems( false );
      }
    }

    #endregion

    #region Public Constants

    // threads
    public const int MaxThreads = 32;

    // memory
    public const int MinMemoryPerThread = 65536;      // 64Kb
    public const int DefaultMemoryPerThread = 33554432;     // 32Mb = 2^25b
    public const int MaxMemoryPerThread = 1073741824;       // 1Gb = 2^30b

    #endregion Public Constants

    #region Private Methods

    internal void AddReference()
    {
      lock( m_lock )
      {
        m_references++;
      }
    }

    /// <summary>
    /// Decrements under the lock and stops at zero, so extra releases are ignored. Only the release
    /// taking the count from 1 to 0 flushes, outside the lock. Example: two BeginUpdate calls, then
    /// two EndUpdate calls, and only the second EndUpdate processes the queue.
    /// </summary>
    internal void ReleaseReference()
    {
      bool releaseThreadsReference = false;

      lock( m_lock )
      {
        if( m_references > 0 )
        {
          if( --m_references == 0 )
          {
            releaseThreadsReference = true;
            m_references = 0;
          }
        }
      }

      if( releaseThreadsReference )
      {
        this.ProcessItems( true );
      }
    }

    #endregion

    #region Private Members

    private object m_lock;
    private MultiThreadManager m_multiThreadManager;
    /// <summary>
    /// Open update sessions; never drops below zero.
    /// </summary>
    private long m_references;
    /// <summary>
    /// True while a blocking ProcessItems run is in progress.
    /// </summary>
    private bool m_waiting;

    #endregion Private Members
  }
}
