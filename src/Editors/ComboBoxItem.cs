using System;

namespace Xceed.Editors
{
  /// <summary>
  /// An item of a WinComboBox: its index in the list and its values, one per column of the
  /// WinComboBox's Columns.
  /// </summary>
  public class ComboBoxItem
  {
    #region Private data members

    private int m_index;
    private object[] m_values;

    #endregion

    #region Constructors

    public ComboBoxItem( int index, object[] values )
    {
      m_index = index;
      m_values = values;
    }

    #endregion

    #region Public properties

    public int Index
    {
      get
      {
        return m_index;
      }
    }

    public object[] Values
    {
      get
      {
        return m_values;
      }
    }

    #endregion
  }
}
