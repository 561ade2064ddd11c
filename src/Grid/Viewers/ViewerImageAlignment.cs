using System;

namespace Xceed.Grid.Viewers
{
  /// <summary>
  /// Where a viewer's image sits in its image area.
  /// </summary>
  public enum ViewerImageAlignment
  {
    TopLeft = 0,
    TopCenter = 1,
    TopRight = 2,
    CenterLeft = 3,
    Center = 4,
    CenterRight = 5,
    BottomLeft = 6,
    BottomCenter = 7,
    BottomRight = 8
  }
}
