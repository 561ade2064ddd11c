using System;
using System.Windows.Forms;

namespace Xceed.Grid.Editors
{
  /// <summary>
  /// Helpers for the controls that show or edit a cell as text.
  /// </summary>
  public class TextEditor
  {
    /// <summary>
    /// Gives the control the cell's font and colors.
    /// </summary>
    public static void CommonSetControlAppearance( Control control, Cell cell )
    {
      control.Font = cell.Font;
      control.ForeColor = cell.ForeColor;
      control.BackColor = cell.BackColor;
    }
  }
}
