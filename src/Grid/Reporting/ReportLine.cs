using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using Xceed.Grid.Reporting.Design;
using Xceed.Utils.XmlSerialization;

namespace Xceed.Grid.Reporting
{
  /// <summary>
  /// A border line of a report element: its dash style, color and thickness. Each part is either
  /// defined or left to its default, and only defined parts are serialized.
  /// </summary>
  public class ReportLine
  {
    public ReportLine()
    {
    }

    #region DashStyle Property

    [Category( "Appearance" )]
    [Description( "The dash style of the line." )]
    [EndUserDisplayName( "Line Style" )]
    public DashStyle DashStyle
    {
      get
      {
        return m_dashStyle;
      }
      set
      {
        m_dashStyle = value;
        // Setting any value, even Solid, marks the style as defined, so it is serialized. Only
        // ResetDashStyle clears the flag.
        m_isDashStyleDefined = true;
      }
    }

    [Browsable( false )]
    public bool IsDashStyleDefined
    {
      get
      {
        return m_isDashStyleDefined;
      }
    }

    public void ResetDashStyle()
    {
      // Goes back to Solid, as in the field initializer, so a reset line matches a new one.
      m_dashStyle = DashStyle.Solid;
      m_isDashStyleDefined = false;
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeDashStyle()
    {
      return this.IsDashStyleDefined;
    }
    #endregion

    #region ForeColor Property

    [Category( "Appearance" )]
    [Description( "The color of the line. Color.Empty leaves it undefined." )]
    [EndUserDisplayName( "Line Color" )]
    [XmlIgnore]
    public Color ForeColor
    {
      get
      {
        return m_foreColor;
      }
      set
      {
        m_foreColor = value;
      }
    }

    [Browsable( false )]
    public bool IsForeColorDefined
    {
      get
      {
        // ForeColor has no flag of its own: Color.Empty is the undefined state, so assigning
        // Color.Empty acts like ResetForeColor. A fully transparent color is not Empty.
        return !m_foreColor.IsEmpty;
      }
    }

    public void ResetForeColor()
    {
      m_foreColor = Color.Empty;
    }

    /// <summary>
    /// XML serialization checks the public ShouldSerializeXmlForeColor, which defers to this.
    /// </summary>
    private bool ShouldSerializeForeColor()
    {
      return this.IsForeColorDefined;
    }

    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    [XmlElement( "ForeColor" )]
    public XmlColor XmlForeColor
    {
      get
      {
        return new XmlColor( this.ForeColor );
      }
      set
      {
        this.ForeColor = value.ToColor();
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeXmlForeColor()
    {
      return this.ShouldSerializeForeColor();
    }
    #endregion

    #region Thickness Property

    [Category( "Appearance" )]
    [Description( "The thickness of the line, in hundredths of an inch. A value of 0 draws no line." )]
    [EndUserDisplayName( "Line Thickness" )]
    public int Thickness
    {
      get
      {
        return m_thickness;
      }
      set
      {
        // A negative value throws before anything is stored, so the old thickness and its defined
        // flag stay as they were.
        if( value < 0 )
          throw new ArgumentOutOfRangeException( "Thickness", value, "Thickness must be greater than or equal to zero." );

        m_thickness = value;
        // 0 is allowed and still counts as defined. A reset also leaves 0, but undefined.
        m_isThicknessDefined = true;
      }
    }

    [Browsable( false )]
    public bool IsThicknessDefined
    {
      get
      {
        return m_isThicknessDefined;
      }
    }

    public void ResetThickness()
    {
      m_thickness = 0;
      m_isThicknessDefined = false;
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeThickness()
    {
      return this.IsThicknessDefined;
    }
    #endregion

    private DashStyle m_dashStyle = DashStyle.Solid;
    private bool m_isDashStyleDefined;
    private Color m_foreColor = Color.Empty;
    private int m_thickness;
    private bool m_isThicknessDefined;
  }
}
