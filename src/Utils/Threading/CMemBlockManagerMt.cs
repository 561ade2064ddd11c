using System;
using System.Threading;

#if NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )

namespace Xceed.Utils.Threading
{
class CMemBlockManagerMt : CMemBlockManager, IDisposable
{
  private uint m_numFreeBlocks;
  private uint m_numFreeBlocksThreshold;
  private bool m_numFreeBlocksThresholdMet;

  ~CMemBlockManagerMt()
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
      if( OutOfMemoryEvent != null )
      {
        OutOfMemoryEvent.Close();
        FreeSpace();
      }
    }

    OutOfMemoryEvent = null;
    Semaphore = null;
  }

  public uint NumFreeBlocks
  {
    get
    {
      return m_numFreeBlocks;
    }
  }

  public bool NumFreeBlocksThresholdMet
  {
    get
    {
      return m_numFreeBlocksThresholdMet;
    }
  }
  private object _criticalSection;

  public Semaphore Semaphore;

  public AutoResetEvent OutOfMemoryEvent;

  public uint AllocateSpace( uint numBlocks, uint numNoLockBlocks )
  {
    if( numNoLockBlocks > numBlocks )
     return MyWindows.E_INVALIDARG;
      
    if( !AllocateSpace( numBlocks ) )
      return MyWindows.E_OUTOFMEMORY;

    uint numLockBlocks = checked( numBlocks - numNoLockBlocks );

    m_numFreeBlocks = numBlocks;
    m_numFreeBlocksThresholdMet = true;

    // Define a threshold to keep memory use at a low water mark.
    // To be effective, this must always be quite lower than mt.NumFreeBlocks.

    m_numFreeBlocksThreshold = checked( (uint)( numLockBlocks * c_freeMemBlockThresholdRatio ) );
    if( m_numFreeBlocksThreshold == 0 )
      m_numFreeBlocksThreshold = 1;

    Threads.Semaphore_Close( ref Semaphore );

    return Threads.Semaphore_Create( ref Semaphore,
      numLockBlocks, numLockBlocks );
  }

  public uint AllocateSpaceAlways( uint desiredNumberOfBlocks, uint numNoLockBlocks )
  {
    if( numNoLockBlocks > desiredNumberOfBlocks )
      return MyWindows.E_INVALIDARG;
    
    for( ; ; )
    {
      if( AllocateSpace( desiredNumberOfBlocks, numNoLockBlocks ) == MyWindows.S_OK )
        return MyWindows.S_OK;

      if( desiredNumberOfBlocks == numNoLockBlocks )
        return MyWindows.E_OUTOFMEMORY;

      // brutal version (binary chop)

      desiredNumberOfBlocks = checked( numNoLockBlocks +
        ( ( desiredNumberOfBlocks - numNoLockBlocks ) >> 1 ) );
    }
  }

  public new void FreeSpace()
  {
    Threads.Semaphore_Close( ref Semaphore );
    base.FreeSpace();
  }

  public uint AllocateBlock()
  {
    uint res;

    uint freeMemBlocks = uint.MaxValue;
    bool warnOutOfMemory = false;

    bool lockTaken = false;
    try
    {
      Monitor.Enter( this._criticalSection, ref lockTaken );

      // we are in a critical section
      res = _AllocateBlock();
      if( res != uint.MaxValue )
        freeMemBlocks = m_numFreeBlocks = checked( m_numFreeBlocks - 1 );

      // when free blocks is down to 0, there is definitely an out of memory: warn other threads.
      // The flag is cleared here, under the lock FreeBlock sets it under.
      if( ( freeMemBlocks == 0 ) && m_numFreeBlocksThresholdMet )
      {
        m_numFreeBlocksThresholdMet = false;
        warnOutOfMemory = true;
      }

      // critical section is exited in the finally block

    }
    finally
    {
      if( lockTaken )
      {
        Monitor.Exit( _criticalSection );
      }
    }

    if( warnOutOfMemory )
    {
      // Notify waiting threads that they should wake up and write their data to disk.
      // Do it outside of the lock, to avoid unncessary context switches.
      OutOfMemoryEvent.Set();
    }

    return res;
  }

  public void FreeBlock( uint p )
  {
    FreeBlock( p, true );
  }

  public void FreeBlock( uint p, bool lockMode )
  {
    if( p == uint.MaxValue )
      return;

    bool lockTaken = false;
    try
    {
      Monitor.Enter( this._criticalSection, ref lockTaken );

      _FreeBlock( p );
      // if the block exists, there should be no overflow error, otherwise we cannot have free blocks we cannot initialize!
      m_numFreeBlocks = checked( m_numFreeBlocks + 1 );

      // Tell other threads they can start using volatile memory again (i.e. Reset()).

      if( m_numFreeBlocks >= m_numFreeBlocksThreshold )
      {
        m_numFreeBlocksThresholdMet = true;
      }

      // critical section is exited in the finally block

    }
    finally
    {
      if( lockTaken )
      {
        Monitor.Exit( _criticalSection );
      }
    }

    if( lockMode )
      Threads.Semaphore_Release1( this.Semaphore );
  }


  public CMemBlockManagerMt()
    : this( 1024u * 1024u )
    {
    }

  public CMemBlockManagerMt( uint blockSize )
    : base( blockSize )
  {
    Threads.CriticalSection_Init( ref this._criticalSection );

    OutOfMemoryEvent = new AutoResetEvent( false );
  }

  private const double c_freeMemBlockThresholdRatio = 0.01; // 1.00%, keep low enough

  public uint ReleaseLockedBlocks( int number )
  {
    return Threads.Semaphore_ReleaseN( Semaphore, checked( (uint)number ) );
  }
}

}

#endif // NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )
