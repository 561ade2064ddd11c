using System;
using System.Collections;

namespace Xceed.Utils.Collections
{
  /// <summary>
  /// Base of the typed lists. Derived classes expose typed members over the protected List*
  /// methods; every insertion goes through OnInsert first, which may move or cancel it.
  /// </summary>
  public abstract class ListBase : ICollection
  {
    protected ListBase()
    {
      m_list = new ArrayList();
    }

    protected ListBase( int initialCapacity )
    {
      m_list = new ArrayList( initialCapacity );
    }

    #region Public Members

    public int Count
    {
      get
      {
        return m_list.Count;
      }
    }

    public IEnumerator GetEnumerator()
    {
      return m_list.GetEnumerator();
    }
    #endregion

    #region Protected Members

    protected bool ListContains( object value )
    {
      return m_list.Contains( value );
    }

    protected int ListIndexOf( object value )
    {
      return m_list.IndexOf( value );
    }

    protected object ListGetItem( int index )
    {
      return m_list[ index ];
    }

    /// <summary>
    /// Returns the index where the value was inserted, or -1 when OnInsert cancelled it.
    /// </summary>
    protected int ListAdd( object value )
    {
      return this.ListInsertCore( m_list.Count, value );
    }

    protected void ListInsert( int index, object value )
    {
      this.ListInsertCore( index, value );
    }

    protected void ListRemove( object value )
    {
      m_list.Remove( value );
    }

    protected void ListRemoveAt( int index )
    {
      m_list.RemoveAt( index );
    }

    protected void ListClear()
    {
      m_list.Clear();
    }

    /// <summary>
    /// Called before a value is inserted at index. Setting cancel leaves the list unchanged.
    /// </summary>
    protected virtual void OnInsert( ref int index, object value, ref bool cancel )
    {
    }
    #endregion

    #region ICollection Members

    void ICollection.CopyTo( Array array, int index )
    {
      m_list.CopyTo( array, index );
    }

    bool ICollection.IsSynchronized
    {
      get
      {
        return false;
      }
    }

    object ICollection.SyncRoot
    {
      get
      {
        return m_list.SyncRoot;
      }
    }
    #endregion

    private int ListInsertCore( int index, object value )
    {
      bool cancel = false;
      this.OnInsert( ref index, value, ref cancel );

      if( cancel )
        return -1;

      m_list.Insert( index, value );
      return index;
    }

    private ArrayList m_list;
  }
}
