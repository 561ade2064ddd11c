using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace Xceed.Grid.Reporting.Design
{
  /// <summary>
  /// Shows a ReportLine in a property grid as the one-line summary of its defined parts
  /// ( thickness, dash style, color ), and expands it to edit each part.
  /// </summary>
  public class ReportLineConverter : ExpandableObjectConverter
  {
    public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
    {
      ReportLine line = value as ReportLine;

      if( ( line == null ) || ( destinationType != typeof( string ) ) )
        return base.ConvertTo( context, culture, value, destinationType );

      string text = string.Empty;

      if( line.IsThicknessDefined )
        text = line.Thickness.ToString( culture );

      if( line.IsDashStyleDefined )
        text = ReportLineConverter.Append( text, line.DashStyle.ToString() );

      if( line.IsForeColorDefined )
        text = ReportLineConverter.Append( text, TypeDescriptor.GetConverter( typeof( Color ) ).ConvertToString( context, culture, line.ForeColor ) );

      return text;
    }

    private static string Append( string text, string part )
    {
      return ( text.Length == 0 ) ? part : text + ", " + part;
    }
  }
}
