using System;

namespace Xceed.Utils.Data
{
  /// <summary>
  /// The indices come from the list change. SetDataBinding's Reset carries -1 for both, so a Reset
  /// has no usable index.
  /// </summary>
  internal class DataChangedEventArgs : EventArgs
  {
    #region Private data members

    private DataChangeType m_changeType;
    private int m_newIndex;
    private int m_oldIndex;

    #endregion

    #region Constructors

    public DataChangedEventArgs( DataChangeType changeType, int newIndex, int oldIndex )
    {
      m_changeType = changeType;
      m_newIndex = newIndex;
      m_oldIndex = oldIndex;
    }

    #endregion

    #region Public properties

    public DataChangeType ChangeType
    {
      get
      {
        return m_changeType;
      }
    }

    public int NewIndex
    {
      get
      {
        return m_newIndex;
      }
    }

    public int OldIndex
    {
      get
      {
        return m_oldIndex;
      }
    }

    #endregion
  }
}
