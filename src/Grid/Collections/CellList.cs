using System;
using System.Collections;

namespace Xceed.Grid.Collections
{
  /// <summary>
  /// The cells of a row, one per column of the grid and in the same order.
  /// </summary>
  public class CellList : ReadOnlyCollectionBase
  {
    internal CellList()
    {
    }

    public Cell this[ int index ]
    {
      get
      {
        return ( Cell )this.InnerList[ index ];
      }
    }

    /// <summary>
    /// The cell of the column that shows the field, or null when there is none.
    /// </summary>
    public Cell this[ string fieldName ]
    {
      get
      {
        foreach( Cell cell in this.InnerList )
        {
          if( cell.ParentColumn.FieldName == fieldName )
            return cell;
        }

        return null;
      }
    }

    internal void Add( Cell cell )
    {
      this.InnerList.Add( cell );
    }

    internal void RemoveAt( int index )
    {
      this.InnerList.RemoveAt( index );
    }
  }
}
