namespace Xceed.Grid.Reporting
{
  /// <summary>
  /// Whether the printed rows of a group grow to show their whole content, up to the group's
  /// RowHeightExpansionLimit.
  /// </summary>
  public enum RowHeightExpansion
  {
    NeverExpand = 0,
    ExpandToContent = 1
  }
}
