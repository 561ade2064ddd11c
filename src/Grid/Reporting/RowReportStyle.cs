using System;

namespace Xceed.Grid.Reporting
{
  /// <summary>
  /// Report style of the rows of one section (data, header, footer, group manager, column manager
  /// or fixed rows). Its settings are those of a visual element, kept in the inherited Properties.
  /// </summary>
  public class RowReportStyle : VisualGridElementReportStyle
  {
    public RowReportStyle()
    {
    }

    protected RowReportStyle( RowReportStyle rowReportStyle )
      : base( rowReportStyle )
    {
    }

    public override object Clone()
    {
      return new RowReportStyle( this );
    }
  }
}
