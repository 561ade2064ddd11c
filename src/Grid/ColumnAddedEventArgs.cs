using System;

namespace Xceed.Grid
{
  /// <summary>
  /// Data of the grid's ColumnAdded event.
  /// </summary>
  public class ColumnAddedEventArgs : EventArgs
  {
    private Column m_column;

    public ColumnAddedEventArgs( Column column )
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
