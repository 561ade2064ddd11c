/*
 * Adds two optional border lines to a row report style, drawn above and below summary cells that
 * have a statistical function. Each line is kept in the inherited Properties store under a private
 * key object. Reading a line creates and stores an empty ReportLine when none exists. The
 * IsDefined property and the Reset method test for that entry and remove it. The Xml properties
 * write a line only when it sets a dash style, fore color or thickness, and a null value on read
 * clears it.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Xceed.Grid;

using Xceed.Grid.Reporting.Design;

namespace Xceed.Grid.Reporting
{
  public class SummaryRowReportStyle : RowReportStyle
  {
    public SummaryRowReportStyle()
      : base()
    {
    }

    /// <summary>
    /// Clone relies on this constructor and passes the source style on to the base constructor.
    /// </summary>
    protected SummaryRowReportStyle( RowReportStyle summaryRowReportStyle )
      : base( summaryRowReportStyle )
    {
    }

    public override object Clone()
    {
      // Building a SummaryRowReportStyle, not a base style, makes the copy keep this type and its
      // summary border properties.
      return new SummaryRowReportStyle( this );
    }

    [Description( "The report style of the top border of the summary cells which have a statistical function defined." )]
    [TypeConverter( typeof( ReportLineConverter ) )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
    [EndUserDisplayName( "Line Above Summaries" )]
    [Category( "Appearance" )]
    [XmlIgnore]
    public ReportLine StatFieldTopBorder
    {
      get
      {
        // Designers edit the returned line in place because of Content serialization, so the same
        // stored instance must be returned each time.
        if( Properties.Contains( StatFieldTopBorderPropertyKey ) )
        {
          return ( ReportLine )Properties[ StatFieldTopBorderPropertyKey ];
        }

        // Reading the property stores an empty line, so afterwards IsStatFieldTopBorderDefined is
        // true even though nothing was set.
        ReportLine line = new ReportLine();
        this.Properties[ StatFieldTopBorderPropertyKey ] = line;
        return line;
      }
    }

    [Browsable( false )]
    public bool IsStatFieldTopBorderDefined
    {
      get
      {
        // This is true whenever a line is stored, even one with no attributes set.
        return this.Properties.Contains( StatFieldTopBorderPropertyKey );
      }
    }

    public void ResetStatFieldTopBorder()
    {
      // After a reset, the next read of StatFieldTopBorder creates and stores a fresh empty line.
      if( this.Properties.Contains( StatFieldTopBorderPropertyKey ) )
        this.Properties.Remove( StatFieldTopBorderPropertyKey );
    }

    private bool ShouldSerializeStatFieldTopBorder()
    {
      // The check must come first because reading StatFieldTopBorder would store a line and make
      // it defined.
      if( !this.IsStatFieldTopBorderDefined )
        return false;

      ReportLine line = this.StatFieldTopBorder;

      // A stored line with no attributes set is not written.
      return line.IsDashStyleDefined
        || line.IsForeColorDefined
        || line.IsThicknessDefined;
    }

    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    [XmlElement( "StatFieldTopBorder" )]
    public ReportLine XmlStatFieldTopBorder
    {
      get
      {
        // Returning null here leaves the StatFieldTopBorder element out of the XML.
        if( !this.ShouldSerializeStatFieldTopBorder() )
          return null;

        return this.StatFieldTopBorder;
      }
      set
      {
        if( value == null )
        {
          this.ResetStatFieldTopBorder();
        }
        else
        {
          // The given instance replaces any stored line as it is, without being copied.
          this.Properties[ StatFieldTopBorderPropertyKey ] = value;
        }
      }
    }

    [Description( "The report style of the bottom border of the summary cells which have a statistical function defined." )]
    [TypeConverter( typeof( ReportLineConverter ) )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
    [EndUserDisplayName( "Line Below Summaries" )]
    [Category( "Appearance" )]
    [XmlIgnore]
    public ReportLine StatFieldBottomBorder
    {
      get
      {
        // The bottom border follows the same lazy-creation, reset and serialization rules as the
        // top border, under its own key.
        if( Properties.Contains( StatFieldBottomBorderPropertyKey ) )
        {
          return ( ReportLine )Properties[ StatFieldBottomBorderPropertyKey ];
        }

        ReportLine line = new ReportLine();
        this.Properties[ StatFieldBottomBorderPropertyKey ] = line;
        return line;
      }
    }

    [Browsable( false )]
    public bool IsStatFieldBottomBorderDefined
    {
      get
      {
        return this.Properties.Contains( StatFieldBottomBorderPropertyKey );
      }
    }

    public void ResetStatFieldBottomBorder()
    {
      if( this.Properties.Contains( StatFieldBottomBorderPropertyKey ) )
        this.Properties.Remove( StatFieldBottomBorderPropertyKey );
    }

    private bool ShouldSerializeStatFieldBottomBorder()
    {
      if( !this.IsStatFieldBottomBorderDefined )
        return false;

      ReportLine line = this.StatFieldBottomBorder;

      return line.IsDashStyleDefined
        || line.IsForeColorDefined
        || line.IsThicknessDefined;
    }

    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    [XmlElement( "StatFieldBottomBorder" )]
    public ReportLine XmlStatFieldBottomBorder
    {
      get
      {
        if( !this.ShouldSerializeStatFieldBottomBorder() )
          return null;

        return this.StatFieldBottomBorder;
      }
      set
      {
        if( value == null )
        {
          this.ResetStatFieldBottomBorder();
        }
        else
        {
          this.Properties[ StatFieldBottomBorderPropertyKey ] = value;
        }
      }
    }

    /// <summary>
    /// Each key is a distinct object matched by reference and shared by all instances of this
    /// class, so the two borders never collide in Properties.
    /// </summary>
    private static readonly object StatFieldTopBorderPropertyKey = new object();
    private static readonly object StatFieldBottomBorderPropertyKey = new object();
  }
}
