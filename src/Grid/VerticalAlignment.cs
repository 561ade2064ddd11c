namespace Xceed.Grid
{
  /// <summary>
  /// Vertical alignment of a grid element's content. Default leaves it to the element; -1 is no
  /// member, since the report styles use it as their reset marker.
  /// </summary>
  public enum VerticalAlignment
  {
    Default = 0,
    Top = 1,
    Center = 2,
    Bottom = 3
  }
}
