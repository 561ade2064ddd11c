using System;

namespace Xceed.Grid
{
  /// <summary>
  /// How the grid shows an error: the error icon, the error colors, or both.
  /// </summary>
  [Flags]
  public enum ErrorBehaviors
  {
    None = 0,
    ShowIcon = 1,
    ChangeColors = 2,
    All = 3
  }
}
