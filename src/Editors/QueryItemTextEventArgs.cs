/*
 * Event data for asking a handler for an item's text. The ComboBoxItem and display format are
 * fixed at construction. The handler sets Text, which stays null until it is assigned.
 */
using System;
using System.ComponentModel.Design.Serialization;


namespace Xceed.Editors
{
  public class QueryItemTextEventArgs : EventArgs
  {
    #region Private data members

    private ComboBoxItem m_comboBoxItem;
    private string m_displayFormat;
    private string m_text;

    #endregion

    #region Constructors

    public QueryItemTextEventArgs( ComboBoxItem item, string displayFormat )
    {
      m_comboBoxItem = item;
      m_displayFormat = displayFormat;
    }

    #endregion

    #region Public properties

    public ComboBoxItem Item
    {
      get
      {
        return m_comboBoxItem;
      }
    }

    public string DisplayFormat
    {
      get
      {
        return m_displayFormat;
      }
    }

    public string Text
    {
      get
      {
        return m_text;
      }
      set
      {
        m_text = value;
      }
    }

    #endregion
  }
}
