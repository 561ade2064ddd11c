using System;
using System.Drawing;
using Xceed.Editors;

namespace Xceed.Grid.Editors
{
  /// <summary>
  /// Helpers for the check box that shows or edits a cell.
  /// </summary>
  public class CheckBoxEditor
  {
    /// <summary>
    /// Gives the check box the cell's font and colors, with the box in the middle of the cell.
    /// </summary>
    public static void CommonSetControlAppearance( WinCheckBox control, Cell cell )
    {
      TextEditor.CommonSetControlAppearance( control, cell );
      control.CheckAlign = ContentAlignment.MiddleCenter;
    }
  }
}
