using System;
using System.Collections;

namespace Xceed.Grid.Collections
{
  /// <summary>
  /// The columns of a grid, in display order. Adding or removing a column adds or removes its cell
  /// in every data row. The paint-index members count the visible fixed and scrolling columns
  /// apart, in display order.
  /// </summary>
  public class ColumnList : ReadOnlyCollectionBase
  {
    private GridControl m_gridControl;

    internal ColumnList( GridControl gridControl )
    {
      m_gridControl = gridControl;
    }

    public Column this[ int index ]
    {
      get
      {
        return ( Column )this.InnerList[ index ];
      }
    }

    /// <summary>
    /// The column of the field, or null when no column shows it.
    /// </summary>
    public Column this[ string fieldName ]
    {
      get
      {
        foreach( Column column in this.InnerList )
        {
          // The first column with that field name wins; the test is an ordinal, case-sensitive
          // string equality.
          if( column.FieldName == fieldName )
            return column;
        }

        return null;
      }
    }

    public int IndexOf( Column column )
    {
      return this.InnerList.IndexOf( column );
    }

    public void Add( Column column )
    {
      this.Add( column, true );
    }

    internal void Add( Column column, bool raiseEvent )
    {
      // A column belongs to one grid at a time; Remove clears the owner so the column can be added
      // again.
      if( column.m_gridControl != null )
        throw new ArgumentException( "The column already belongs to a grid.", "column" );

      column.m_gridControl = m_gridControl;
      // The column is appended last, and each row's new cell is appended last too, so a cell's
      // index in a row stays that of its column.
      this.InnerList.Add( column );

      foreach( DataRow row in m_gridControl.DataRows )
        row.Cells.Add( new Cell( row, column ) );

      m_gridControl.Invalidate();

      // With raiseEvent false, only ColumnAdded is skipped; the cells are still added and the grid
      // repainted.
      if( raiseEvent )
        m_gridControl.OnColumnAdded( new ColumnAddedEventArgs( column ) );
    }

    public void Remove( Column column )
    {
      int index = this.InnerList.IndexOf( column );

      // A column not in the list is ignored, with no event.
      if( index < 0 )
        return;

      this.InnerList.RemoveAt( index );

      // Cells are removed by the column's index, which relies on cells and columns keeping the
      // same order.
      foreach( DataRow row in m_gridControl.DataRows )
        row.Cells.RemoveAt( index );

      column.m_gridControl = null;
      m_gridControl.Invalidate();
      m_gridControl.OnColumnRemoved( new ColumnRemovedEventArgs( column ) );
    }

    public int PaintableFixedColumnCount
    {
      get
      {
        return this.GetPaintableColumns( true ).Count;
      }
    }

    public int PaintableScrollingColumnCount
    {
      get
      {
        return this.GetPaintableColumns( false ).Count;
      }
    }

    public Column GetFixedColumnFromPaintIndex( int paintIndex )
    {
      return ( Column )this.GetPaintableColumns( true )[ paintIndex ];
    }

    public Column GetScrollingColumnFromPaintIndex( int paintIndex )
    {
      return ( Column )this.GetPaintableColumns( false )[ paintIndex ];
    }

    internal ArrayList GetPaintableColumns( bool fixedColumns )
    {
      // A new list is built on every call, so each count or paint-index lookup walks all the
      // columns; an index out of range throws ArgumentOutOfRangeException.
      ArrayList columns = new ArrayList();

      foreach( Column column in this.InnerList )
      {
        if( column.Visible && ( column.Fixed == fixedColumns ) )
          columns.Add( column );
      }

      return columns;
    }
  }
}
