using System;
using System.Drawing;

namespace Xceed.Utils.XmlSerialization
{
  /// <summary>
  /// XmlSerializer form of a Font: its family name, size, style and unit.
  /// </summary>
  public class XmlFont
  {
    public XmlFont()
    {
    }

    /// <summary>
    /// The font must not be null. Only the family name, size, style and unit are kept, so ToFont
    /// gives back a font built from these four alone.
    /// </summary>
    public XmlFont( Font font )
    {
      m_familyName = font.FontFamily.Name;
      m_size = font.Size;
      m_style = font.Style;
      m_unit = font.Unit;
    }

    public string FamilyName
    {
      get
      {
        return m_familyName;
      }
      set
      {
        m_familyName = value;
      }
    }

    public float Size
    {
      get
      {
        return m_size;
      }
      set
      {
        m_size = value;
      }
    }

    public FontStyle Style
    {
      get
      {
        return m_style;
      }
      set
      {
        m_style = value;
      }
    }

    public GraphicsUnit Unit
    {
      get
      {
        return m_unit;
      }
      set
      {
        m_unit = value;
      }
    }

    public Font ToFont()
    {
      return new Font( m_familyName, m_size, m_style, m_unit );
    }

    private string m_familyName;
    private float m_size;
    private FontStyle m_style;
    /// <summary>
    /// An instance deserialized without a Unit value gives a font in points.
    /// </summary>
    private GraphicsUnit m_unit = GraphicsUnit.Point;
  }
}
