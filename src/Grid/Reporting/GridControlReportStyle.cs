/*
 * Report style for a whole grid control; it adds style slots for the fixed header and fixed footer
 * rows to the inherited grid settings. Each slot lives in the inherited Properties bag under a
 * private static key. The public property creates and stores an empty RowReportStyle the first
 * time it is read. Its Xml-prefixed twin reads only what is already stored, and on deserialization
 * it puts the given instance straight into the bag. The RowLayout members remain only as obsolete
 * stubs, and KeepTogether and PageBreak are hidden again from browsing and designer serialization.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using Xceed.Grid.Reporting.Design;

namespace Xceed.Grid.Reporting
{
  public class GridControlReportStyle : GridReportStyle
  {
    public GridControlReportStyle() : base()
    {
    }

    protected GridControlReportStyle( GridControlReportStyle gridControlReportStyle ) : base( gridControlReportStyle )
    {
    }

    /// <summary>
    /// Cloning goes through the protected copy constructor so the copy keeps this exact type; a
    /// subclass that does not override Clone the same way would get a GridControlReportStyle back.
    /// </summary>
    public override object Clone()
    {
      return new GridControlReportStyle( this );
    }

    #region FixedFooterRow Property
    /// <summary>
    /// Only the identity of this object names the slot in the Properties bag; no other code can
    /// produce the same key.
    /// </summary>
    private static readonly object FixedFooterRowPropertyKey = new object();
    [
    Category( "Appearance" ),
    Description( "The report style of the rows contained in a GridControl's FixedFooterRows section." ),
    XmlIgnore(),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Content ),
    EndUserBrowsable( false ),
    TypeConverter( "Xceed.Grid.Design.BlankExpandableObjectConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )
    ]
    public RowReportStyle FixedFooterRow
    {
      get
      {
        // Reading this property has a side effect: the first get stores a new empty
        // RowReportStyle, so IsFixedFooterRowDefined becomes true after any read, including one
        // made by a designer walking this Content-serialized property.
        if( this.Properties.Contains( GridControlReportStyle.FixedFooterRowPropertyKey ) )
          return ( RowReportStyle )this.Properties[ GridControlReportStyle.FixedFooterRowPropertyKey ];

        RowReportStyle fixedFooterRow = new RowReportStyle();
        this.Properties[ GridControlReportStyle.FixedFooterRowPropertyKey ] = fixedFooterRow;
        return fixedFooterRow;
      }
    }

    [Browsable( false )]
    public bool IsFixedFooterRowDefined
    {
      get
      {
        // True only once the slot has been filled, either by a read of FixedFooterRow or by the
        // XmlFixedFooterRow setter.
        return this.Properties.Contains( GridControlReportStyle.FixedFooterRowPropertyKey );
      }
    }

    public void ResetFixedFooterRow()
    {
      // Unlike the resets of the background settings in GridReportStyle, this raises no change
      // event; the next read of FixedFooterRow creates a fresh empty style.
      if( this.Properties.Contains( GridControlReportStyle.FixedFooterRowPropertyKey ) )
        this.Properties.Remove( GridControlReportStyle.FixedFooterRowPropertyKey );
    }

    [
    XmlElement( "FixedFooterRow" ),
    Browsable( false ),
    EditorBrowsable( EditorBrowsableState.Never ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
    ]
    public RowReportStyle XmlFixedFooterRow
    {
      get
      {
        // Checking IsFixedFooterRowDefined first keeps XML serialization from creating an empty
        // style through the lazy getter; an unset slot yields null, so no FixedFooterRow element
        // is written.
        if( !this.IsFixedFooterRowDefined )
          return null;

        return this.FixedFooterRow;
      }
      set
      {
        // A null value clears the slot, so the next read of FixedFooterRow creates a new default
        // style.
        if( value == null )
        {
          this.ResetFixedFooterRow();
        }
        else
        {
          // The XML serializer already created an instance
          this.Properties[ GridControlReportStyle.FixedFooterRowPropertyKey ] = value;
        }
      }
    }
    #endregion

    #region FixedHeaderRow Property
    private static readonly object FixedHeaderRowPropertyKey = new object();
    [
    Category( "Appearance" ),
    Description( "The report style of the rows contained in a GridControl's FixedHeaderRows section." ),
    XmlIgnore(),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Content ),
    EndUserBrowsable( false ),
    TypeConverter( "Xceed.Grid.Design.BlankExpandableObjectConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )
    ]
    public RowReportStyle FixedHeaderRow
    {
      get
      {
        // Same lazy pattern as FixedFooterRow: the first read stores an empty RowReportStyle and
        // makes IsFixedHeaderRowDefined true from then on.
        if( this.Properties.Contains( GridControlReportStyle.FixedHeaderRowPropertyKey ) )
          return ( RowReportStyle )this.Properties[ GridControlReportStyle.FixedHeaderRowPropertyKey ];

        RowReportStyle fixedHeaderRow = new RowReportStyle();
        this.Properties[ GridControlReportStyle.FixedHeaderRowPropertyKey ] = fixedHeaderRow;
        return fixedHeaderRow;
      }
    }

    [Browsable( false )]
    public bool IsFixedHeaderRowDefined
    {
      get
      {
        return this.Properties.Contains( GridControlReportStyle.FixedHeaderRowPropertyKey );
      }
    }

    public void ResetFixedHeaderRow()
    {
      if( this.Properties.Contains( GridControlReportStyle.FixedHeaderRowPropertyKey ) )
        this.Properties.Remove( GridControlReportStyle.FixedHeaderRowPropertyKey );
    }

    [
    Browsable( false ),
    XmlElement( "FixedHeaderRow" ),
    EditorBrowsable( EditorBrowsableState.Never ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
    ]
    public RowReportStyle XmlFixedHeaderRow
    {
      get
      {
        // Returns null rather than reading FixedHeaderRow, so an unset header style is not created
        // just to be written out.
        if( !this.IsFixedHeaderRowDefined )
          return null;

        return this.FixedHeaderRow;
      }
      set
      {
        if( value == null )
        {
          this.ResetFixedHeaderRow();
        }
        else
        {
          // The XML serializer already created an instance
          this.Properties[ GridControlReportStyle.FixedHeaderRowPropertyKey ] = value;
        }
      }
    }
    #endregion

    #region RowLayout Property
    /// <summary>
    /// The Obsolete attribute's second argument, true, makes any compiled use of this property an
    /// error; the fixed PageSpanning getter and the empty setter are all that reflection-based
    /// callers such as a designer can still reach.
    /// </summary>
    [
    Browsable( false ),
    EditorBrowsable( EditorBrowsableState.Never ),
    Obsolete( "The RowLayout property is obsolete and has been replaced by the ReportSettings.ColumnLayout property.", true ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
    Description( "Indicates how rows which surpass the available page width are printed." ),
    XmlIgnore(),
    Category( "Appearance" )
    ]
    public RowLayout RowLayout
    {
      get
      {
        return RowLayout.PageSpanning;
      }
      set
      {
      }
    }

    [
    Browsable( false ),
    EditorBrowsable( EditorBrowsableState.Never ),
    Obsolete( "The IsRowLayoutDefined property is obsolete and has been replaced by the ReportSettings.IsColumnLayoutDefined property.", true )
    ]
    public bool IsRowLayoutDefined
    {
      get
      {
        // Nothing is ever stored for RowLayout, so this is fixed at false.
        return false;
      }
    }

    [
    EditorBrowsable( EditorBrowsableState.Never ),
    Obsolete( "The ResetRowLayout method is obsolete and has been replaced by the ReportSettings.ResetColumnLayout method.", true )
    ]
    public void ResetRowLayout()
    {
    }

    [
    Browsable( false ),
    EditorBrowsable( EditorBrowsableState.Never ),
    Obsolete( "The ShouldSerializeRowLayout property is obsolete and has been replaced by the ReportSettings.ShouldSerializeColumnLayout property.", true )
    ]
    public bool ShouldSerializeRowLayout()
    {
      return false;
    }

    /// <summary>
    /// Declared with new, this event hides a same-named event of a base class; its Obsolete
    /// attribute only warns, so code that subscribes still compiles.
    /// </summary>
    [
    Browsable( false ),
    EditorBrowsable( EditorBrowsableState.Never ),
    Category( "Property Changed" ),
    Obsolete( "The RowLayoutChanged event is obsolete." ),
    Description( "Raised when the value of the RowLayout property is changed" )
    ]
    public new event EventHandler RowLayoutChanged;

    [
    EditorBrowsable( EditorBrowsableState.Never ),
    Obsolete( "The OnRowLayoutChanged method is obsolete.", true )
    ]
    protected virtual void OnRowLayoutChanged( EventArgs e )
    {
    }
    #endregion

    #region KeepTogether Property
    /// <summary>
    /// The value passes straight through to the base; the attributes hide it from the property grid
    /// and keep the designer from writing it out.
    /// </summary>
    [
    Browsable( false ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
    EditorBrowsable( EditorBrowsableState.Never )
    ]
    public new bool KeepTogether
    {
      get
      {
        return base.KeepTogether;
      }
      set
      {
        base.KeepTogether = value;
      }
    }
    #endregion

    #region PageBreak Property
    /// <summary>
    /// Same pass-through as KeepTogether: PageBreak keeps the base behaviour but is hidden from
    /// browsing and designer serialization.
    /// </summary>
    [
    Browsable( false ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
    EditorBrowsable( EditorBrowsableState.Never )
    ]
    public new PageBreak PageBreak
    {
      get
      {
        return base.PageBreak;
      }
      set
      {
        base.PageBreak = value;
      }
    }
    #endregion
  }
}
