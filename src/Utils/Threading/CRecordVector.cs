using System;
using System.Collections.Generic;
using System.Linq;

#if NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )

namespace Xceed.Utils.Threading
{
class CRecordVector<T>
{
  private List<T> m_list;

  public CRecordVector()
  {
    this.m_list = new List<T>();
  }

  public void ClearAndFree()
  {
    this.m_list.Clear();
  }

  public uint Size()
  {
    return checked( (uint) m_list.Count );
  }

  public void Add( T item )
  {
    m_list.Add( item );
  }

  public T Back()
  {
    return m_list[ checked( m_list.Count - 1 ) ];
  }

  public void DeleteBack()
  {
    m_list.RemoveAt( checked( m_list.Count - 1 )  );
  }

  public T this[ int index ]
  {
    get
    {
      return m_list[ index ];
    }
    set
    {
      m_list[ index ] = value;
    }
  }

  public T this[ uint index ]
  {
    get
    {
      return m_list[ checked ( (int)index ) ] ;
    }
    set
    {
      m_list[ checked( (int)index ) ] = value;
    }
  }

}

}

#endif // NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )
