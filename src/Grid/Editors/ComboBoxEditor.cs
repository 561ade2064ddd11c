using System;
using Xceed.Editors;

namespace Xceed.Grid.Editors
{
  /// <summary>
  /// Helpers for the combo box that shows or edits a cell.
  /// </summary>
  public class ComboBoxEditor
  {
    /// <summary>
    /// Gives the combo box the cell's font and colors, as a text editor gets them.
    /// </summary>
    public static void CommonSetControlAppearance( WinComboBox control, Cell cell )
    {
      TextEditor.CommonSetControlAppearance( control, cell );
    }
  }
}
