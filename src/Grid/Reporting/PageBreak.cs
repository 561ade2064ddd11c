namespace Xceed.Grid.Reporting
{
  /// <summary>
  /// Where a page break is inserted around a group when the report is printed.
  /// </summary>
  public enum PageBreak
  {
    None = 0,
    Before = 1,
    After = 2
  }
}
