namespace Xceed.Grid
{
  /// <summary>
  /// How an image is laid out in its area. None is -1, the value the report styles reset with.
  /// </summary>
  public enum ImageStyle
  {
    None = -1,
    Align = 0,
    Stretch = 1,
    Tile = 2
  }
}
