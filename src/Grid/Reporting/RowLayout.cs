namespace Xceed.Grid.Reporting
{
  /// <summary>
  /// How rows wider than the page are printed; only read by the obsolete
  /// GridControlReportStyle.RowLayout.
  /// </summary>
  public enum RowLayout
  {
    PageSpanning = 0
  }
}
