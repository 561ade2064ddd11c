using System;

namespace Xceed.Editors
{
  /// <summary>
  /// A column of a WinComboBox's drop-down list.
  /// </summary>
  public class ColumnInfo
  {
    #region Private data members

    private string m_name;

    #endregion

    #region Constructors

    public ColumnInfo( string name )
    {
      m_name = name;
    }

    #endregion

    #region Public properties

    public string Name
    {
      get
      {
        return m_name;
      }
    }

    #endregion
  }
}
