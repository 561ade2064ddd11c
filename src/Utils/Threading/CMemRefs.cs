using System;
using System.Collections.Generic;

#if NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )

namespace Xceed.Utils.Threading
{
class CMemRefs : IDisposable
{
  private CMemBlockManagerMt m_manager;
  private SortedList<UInt64, CMemBlocks2> m_refs;

  public CMemRefs( Xceed.Utils.Threading.CMemBlockManagerMt manager )
  {
    m_manager = manager;
    m_refs = new SortedList<UInt64, CMemBlocks2>();
  }

  public void Dispose()
  {
    this.Dispose( true );
    GC.SuppressFinalize( this );
  }

  protected virtual void Dispose( bool disposing )
  {
    if( m_manager != null )
    {
      if( disposing )
      {
        foreach( CMemBlocks2 refValue in m_refs.Values )
        {
          refValue.FreeOpt( m_manager );
        }
        m_refs.Clear();
      }

      m_manager = null;
      m_refs = null;
    }
  }

  public CMemBlockManagerMt Manager
  {
    get
    {
      return m_manager;
    }
  }

  public IDictionary<UInt64, CMemBlocks2> Refs
  {
    get
    {
      return m_refs;
    }
  }

  public IList<UInt64> RefsIndexes
  {
    get
    {
      return m_refs.Keys;
    }
  }

  public IList<CMemBlocks2> RefsList
  {
    get
    {
      return m_refs.Values;
    }
  }
}

}

#endif // NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )
