using System;
using System.Collections;

namespace Xceed.Grid.Collections
{
  /// <summary>
  /// The data rows of a grid, one per item of its data source and in the same order.
  /// </summary>
  public class DataRowList : ReadOnlyCollectionBase
  {
    internal DataRowList()
    {
    }

    public DataRow this[ int index ]
    {
      get
      {
        return ( DataRow )this.InnerList[ index ];
      }
    }

    internal void Add( DataRow row )
    {
      this.InnerList.Add( row );
    }

    internal void RemoveAt( int index )
    {
      this.InnerList.RemoveAt( index );
    }
  }
}
