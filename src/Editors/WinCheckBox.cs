using System;
using System.Windows.Forms;

namespace Xceed.Editors
{
  /// <summary>
  /// The check box editor: a check box with the three states checked, unchecked and indeterminate.
  /// </summary>
  public class WinCheckBox : CheckBox
  {
    public WinCheckBox()
    {
      this.ThreeState = true;
    }
  }
}
