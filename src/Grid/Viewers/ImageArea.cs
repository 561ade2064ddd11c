using System;

namespace Xceed.Grid.Viewers
{
  /// <summary>
  /// The part of a cell given to a viewer's image: a strip left or right of the text, or the whole
  /// cell (no text is drawn then).
  /// </summary>
  public enum ImageArea
  {
    LeftOfText = 0,
    RightOfText = 1,
    AllContent = 2
  }
}
