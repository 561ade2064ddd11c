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

    /// <summary>
    /// The line's parts go to the property grid wrapped in EndUserPropertyDescriptor, as a report
    /// style's properties do, so they show under their EndUserDisplayName.
    /// </summary>
    public override PropertyDescriptorCollection GetProperties( ITypeDescriptorContext context, object value, Attribute[] attributes )
    {
      PropertyDescriptorCollection endUserPropertyDescriptors = new PropertyDescriptorCollection( null );

      foreach( PropertyDescriptor propertyDescriptor in base.GetProperties( context, value, attributes ) )
        endUserPropertyDescriptors.Add( new EndUserPropertyDescriptor( propertyDescriptor ) );

      return endUserPropertyDescriptors;
    }

    private static string Append( string text, string part )
    {
      return ( text.Length == 0 ) ? part : text + ", " + part;
    }
  }
}
