using System;

namespace Xceed.Grid
{
  /// <summary>
  /// The scroll bars a grid may show; each appears only while the content overflows that way.
  /// </summary>
  [Flags]
  public enum GridScrollBars
  {
    None = 0,
    Horizontal = 1,
    Vertical = 2,
    Both = 3
  }
}
