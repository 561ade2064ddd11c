using System;

namespace Xceed.Grid
{
  /// <summary>
  /// The corner of the resizing grip.
  /// </summary>
  public enum GripLocation
  {
    None = 0,
    BottomRight = 1,
    BottomLeft = 2,
    TopRight = 3,
    TopLeft = 4
  }
}
