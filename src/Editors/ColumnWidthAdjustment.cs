using System;

namespace Xceed.Editors
{
  /// <summary>
  /// Selected through WinComboBox.ColumnWidthAdjustment; the default is FitToItems.
  /// </summary>
  public enum ColumnWidthAdjustment
  {
    FitToItems,
    ExtendLastColumn,
    FitMaximumWidth
  }
}
