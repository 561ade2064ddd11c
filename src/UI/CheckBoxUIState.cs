using System;

namespace Xceed.UI
{
  /// <summary>
  /// The state a check box is painted in, as flags; 0 is unchecked.
  /// </summary>
  public struct CheckBoxUIState
  {
    public const int Checked = 1;
    public const int Mixed = 2;

    private int m_flags;

    public CheckBoxUIState( int flags )
    {
      m_flags = flags;
    }

    public int Flags
    {
      get
      {
        return m_flags;
      }
    }
  }
}
