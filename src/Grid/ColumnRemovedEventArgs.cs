using System;

namespace Xceed.Grid
{
  /// <summary>
  /// Data of the grid's ColumnRemoved event.
  /// </summary>
  public class ColumnRemovedEventArgs : EventArgs
  {
    private Column m_column;

    public ColumnRemovedEventArgs( Column column )
    {
      m_column = column;
    }

    public Column Column
    {
      get
      {
        return m_column;
      }
    }
  }
}
