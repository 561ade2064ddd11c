using System;
using Xceed.Grid.Collections;

namespace Xceed.Grid
{
  /// <summary>
  /// A row that shows one item of the grid's data source, with a cell per column.
  /// </summary>
  public class DataRow : Row
  {
    private int m_index = -1;
    private CellList m_cells = new CellList();

    public DataRow()
    {
    }

    /// <summary>
    /// Copies the template's settings, such as its height and colors, but not its cells.
    /// </summary>
    protected internal DataRow( DataRow template )
      : base( template )
    {
    }

    /// <summary>
    /// The row's position in its grid's DataRows, which is also its item's position in the data
    /// source; -1 for a row that is not in a grid, such as the template.
    /// </summary>
    public int Index
    {
      get
      {
        return m_index;
      }
    }

    /// <summary>
    /// The row's cells, in the order of the grid's columns.
    /// </summary>
    public CellList Cells
    {
      get
      {
        return m_cells;
      }
    }

    internal void SetIndex( int index )
    {
      m_index = index;
    }
  }
}
