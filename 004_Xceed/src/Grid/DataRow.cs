using System;

namespace Xceed.Grid
{
  /// <summary>
  /// A row that shows one item of the grid's data source, with a cell per column.
  /// </summary>
  public class DataRow : Row
  {
    private int m_index = -1;

    public DataRow()
    {
    }

    protected DataRow( DataRow template )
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
  }
}
