using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace Xceed.Utils.XmlSerialization
{
  /// <summary>
  /// XmlSerializer form of a Color: a known or system color is written by name, any other color as
  /// "#AARRGGBB", and Color.Empty as no text at all.
  /// </summary>
  public class XmlColor
  {
    public XmlColor()
    {
    }

    public XmlColor( Color color )
    {
      if( color.IsEmpty )
        m_value = null;
      else if( color.IsKnownColor )
        m_value = color.Name;
      else
        m_value = "#" + color.ToArgb().ToString( "X8", CultureInfo.InvariantCulture );
    }

    [XmlText]
    public string Value
    {
      get
      {
        return m_value;
      }
      set
      {
        m_value = value;
      }
    }

    public Color ToColor()
    {
      if( ( m_value == null ) || ( m_value.Length == 0 ) )
        return Color.Empty;

      if( m_value[ 0 ] == '#' )
        return Color.FromArgb( int.Parse( m_value.Substring( 1 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture ) );

      return Color.FromName( m_value );
    }

    private string m_value;
  }
}
