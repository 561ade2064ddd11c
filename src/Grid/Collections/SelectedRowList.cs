using System;
using System.Collections;

namespace Xceed.Grid.Collections
{
  /// <summary>
  /// The selected rows of a grid. Every change repaints the grid.
  /// </summary>
  public class SelectedRowList : ReadOnlyCollectionBase
  {
    private GridControl m_gridControl;

    internal SelectedRowList( GridControl gridControl )
    {
      m_gridControl = gridControl;
    }

    public Row this[ int index ]
    {
      get
      {
        return ( Row )this.InnerList[ index ];
      }
    }

    public bool Contains( Row row )
    {
      return this.InnerList.Contains( row );
    }

    public void Add( Row row )
    {
      if( !this.InnerList.Contains( row ) )
      {
        this.InnerList.Add( row );
        m_gridControl.Invalidate();
      }
    }

    public void Remove( Row row )
    {
      this.InnerList.Remove( row );
      m_gridControl.Invalidate();
    }

    public void Clear()
    {
      this.InnerList.Clear();
      m_gridControl.Invalidate();
    }

    /// <summary>
    /// Leaves the row as the only selected one; null leaves none.
    /// </summary>
    public void ResetTo( Row row )
    {
      this.InnerList.Clear();

      if( row != null )
        this.InnerList.Add( row );

      m_gridControl.Invalidate();
    }
  }
}
