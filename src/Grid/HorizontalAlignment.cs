namespace Xceed.Grid
{
  /// <summary>
  /// Horizontal alignment of a grid element's content. Default leaves it to the element; -1 is no
  /// member, since the report styles use it as their reset marker.
  /// </summary>
  public enum HorizontalAlignment
  {
    Default = 0,
    Left = 1,
    Center = 2,
    Right = 3
  }
}
