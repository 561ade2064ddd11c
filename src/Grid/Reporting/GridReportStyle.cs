/*
 * Report style for a grid; it extends the group style with a background image, the image's
 * alignment and drawing style, a column manager row style, and three lists of nested styles for
 * data rows, detail grids and group levels. Scalar settings sit in the inherited Properties bag
 * under private static keys. A setter stores a value only when it differs from the stored one,
 * then raises the matching Changed event. A reset removes the entry and raises the event only if
 * something was removed. Getters fall back to defaults when nothing is stored, and the
 * IsXxxDefined, ShouldSerializeXxx and Xml-prefixed members let designers and the XML serializer
 * write out only settings that were made explicitly.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Xml.Serialization;
using Xceed.Grid.Reporting.Design;
using Xceed.Utils.XmlSerialization;

namespace Xceed.Grid.Reporting
{
  public class GridReportStyle : GroupReportStyle
  {
    public GridReportStyle() : base()
    {
    }

    /// <summary>
    /// Copy constructor used by Clone. The clone gets DataRows, DetailGrids and GroupLevels lists
    /// of its own, so adding or removing entries in one leaves the other alone; the styles they
    /// hold are shared, as the values of the Properties bag are.
    /// </summary>
    protected GridReportStyle( GridReportStyle gridReportStyle ) : base( gridReportStyle )
    {
      // The loops are bounded by the Count properties, so a source whose lists were never created
      // leaves the copy's lists uncreated as well.
      for( int i = 0; i < gridReportStyle.DataRowCount; i++ )
        this.DataRows.Add( gridReportStyle.DataRows[ i ] );
      for( int i = 0; i < gridReportStyle.DetailGridCount; i++ )
        this.DetailGrids.Add( gridReportStyle.DetailGrids[ i ] );
      for( int i = 0; i < gridReportStyle.GroupLevelCount; i++ )
        this.GroupLevels.Add( gridReportStyle.GroupLevels[ i ] );
    }

    /// <summary>
    /// Overridden so that cloning a GridReportStyle returns this type and carries the three lists
    /// over through the copy constructor.
    /// </summary>
    public override object Clone()
    {
      return new GridReportStyle( this );
    }

    #region BackgroundImage Property
    private static readonly object BackgroundImagePropertyKey = new object();
    [Category( "Appearance" ),
    XmlIgnore(),
    Localizable( true ),
    Description( "The background image of the report." ),
    EndUserDisplayName( "Background Image" )]
    public Image BackgroundImage
    {
      get
      {
        // No stored image means null; there is no separate default image.
        if( this.Properties.Contains( GridReportStyle.BackgroundImagePropertyKey ) )
          return ( Image )this.Properties[ GridReportStyle.BackgroundImagePropertyKey ];

        return null;
      }
      set
      {
        // Null acts as the reset value: it removes the entry, and raises BackgroundImageChanged
        // only if one was stored, instead of storing null.
        if( value == null )
        {
          this.ResetBackgroundImage();
          return;
        }

        // Image does not overload ==, so this compares references; assigning a different Image
        // object with identical pixels still counts as a change and raises the event.
        if( ( this.Properties.Contains( GridReportStyle.BackgroundImagePropertyKey ) ) 
          && ( ( Image )this.Properties[ GridReportStyle.BackgroundImagePropertyKey ] == value ) )
          return;

        this.Properties[ GridReportStyle.BackgroundImagePropertyKey ] = value;
        this.OnBackgroundImageChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    public bool IsBackgroundImageDefined
    {
      get
      {
        return this.Properties.Contains( GridReportStyle.BackgroundImagePropertyKey );
      }
    }

    public void ResetBackgroundImage()
    {
      // The event fires only when an image was actually stored, so resetting an unset property
      // raises nothing.
      if( this.Properties.Contains( GridReportStyle.BackgroundImagePropertyKey ) )
      {
        this.Properties.Remove( GridReportStyle.BackgroundImagePropertyKey );
        this.OnBackgroundImageChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// Private; ShouldSerializeXmlBackgroundImage exposes the same answer for the XML-facing
    /// property.
    /// </summary>
    private bool ShouldSerializeBackgroundImage()
    {
      return this.IsBackgroundImageDefined;
    }

    [Category( "Property Changed" ),
    Description( "Raised when the value of the BackgroundImage property is changed" )]
    public event EventHandler BackgroundImageChanged;

    protected virtual void OnBackgroundImageChanged( EventArgs e )
    {
      if( this.BackgroundImageChanged != null )
        this.BackgroundImageChanged( this, e );
    }

    /// <summary>
    /// BackgroundImage itself is XmlIgnore'd, so this wrapper is what the XML serializer writes as
    /// the BackgroundImage element, converting to XmlImage on get and back through ToImage on set.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [XmlElement( "BackgroundImage", IsNullable = true )]
    public XmlImage XmlBackgroundImage
    {
      get
      {
        // A new XmlImage is built on every get; nothing is cached.
        return ( this.BackgroundImage == null ) ?
          null : new XmlImage( this.BackgroundImage );
      }
      set
      {
        // Assigning through BackgroundImage means a deserialized null resets the setting, and a
        // real image raises BackgroundImageChanged like any other assignment.
        this.BackgroundImage = ( value == null ) ? null : value.ToImage();
      }
    }

    /// <summary>
    /// Follows the ShouldSerialize naming pattern for XmlBackgroundImage, so the element is written
    /// only when an image has been set.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeXmlBackgroundImage()
    {
      return this.ShouldSerializeBackgroundImage();
    }
    #endregion

    #region BackgroundImageAlignment Property
    private static readonly object BackgroundImageAlignmentPropertyKey = new object();
    [Category( "Appearance" ),
    Localizable( true ),
    Description( "The alignment of the report's background image." ),
    EndUserDisplayName( "Background Image Alignment" )]
    public ContentAlignment BackgroundImageAlignment
    {
      get
      {
        if( this.Properties.Contains( GridReportStyle.BackgroundImageAlignmentPropertyKey ) )
          return ( ContentAlignment )this.Properties[ GridReportStyle.BackgroundImageAlignmentPropertyKey ];

        // This default is returned but never stored, so IsBackgroundImageAlignmentDefined stays
        // false and nothing is serialized for it.
        return ContentAlignment.MiddleCenter;
      }
      set
      {
        // The cast -1 matches none of ContentAlignment's named members and serves as the reset
        // request. For example, setting it on a style that holds TopLeft removes the entry, and
        // the getter then returns MiddleCenter.
        if( value == ( ContentAlignment )( -1 ) )
        {
          this.ResetBackgroundImageAlignment();
          return;
        }

        // Setting the value already stored does nothing and raises no event. Setting MiddleCenter
        // on an unset style still stores it, so the property becomes defined and serialized even
        // though the visible value is unchanged.
        if( ( this.Properties.Contains( GridReportStyle.BackgroundImageAlignmentPropertyKey ) ) 
          && ( ( ContentAlignment )this.Properties[ GridReportStyle.BackgroundImageAlignmentPropertyKey ] == value ) )
          return;

        this.Properties[ GridReportStyle.BackgroundImageAlignmentPropertyKey ] = value;
        this.OnBackgroundImageAlignmentChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    public bool IsBackgroundImageAlignmentDefined
    {
      get
      {
        return this.Properties.Contains( GridReportStyle.BackgroundImageAlignmentPropertyKey );
      }
    }

    public void ResetBackgroundImageAlignment()
    {
      if( this.Properties.Contains( GridReportStyle.BackgroundImageAlignmentPropertyKey ) )
      {
        this.Properties.Remove( GridReportStyle.BackgroundImageAlignmentPropertyKey );
        this.OnBackgroundImageAlignmentChanged( EventArgs.Empty );
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeBackgroundImageAlignment()
    {
      return this.IsBackgroundImageAlignmentDefined;
    }

    [Category( "Property Changed" ),
    Description( "Raised when the value of the BackgroundImageAlignment property is changed" )]
    public event EventHandler BackgroundImageAlignmentChanged;

    protected virtual void OnBackgroundImageAlignmentChanged( EventArgs e )
    {
      if( this.BackgroundImageAlignmentChanged != null )
        this.BackgroundImageAlignmentChanged( this, e );
    }
    #endregion

    #region BackgroundImageStyle Property
    private static readonly object BackgroundImageStylePropertyKey = new object();
    [Category( "Appearance" ),
    Localizable( true ),
    Description( "The style of the report's background image." ),
    EndUserDisplayName( "Background Image Style" )]
    public ImageStyle BackgroundImageStyle
    {
      get
      {
        if( this.Properties.Contains( GridReportStyle.BackgroundImageStylePropertyKey ) )
          return ( ImageStyle )this.Properties[ GridReportStyle.BackgroundImageStylePropertyKey ];

        // Align is the default; like the alignment default, it is returned but never stored.
        return ImageStyle.Align;
      }
      set
      {
        // ImageStyle.None (-1) acts as a "reset to default" sentinel, as for BackgroundImageAlignment.
        if( value == ImageStyle.None )
        {
          this.ResetBackgroundImageStyle();
          return;
        }

        // Same guard as for the alignment: an unchanged value is neither stored nor announced, but
        // an explicit default is still stored.
        if( ( this.Properties.Contains( GridReportStyle.BackgroundImageStylePropertyKey ) ) 
          && ( ( ImageStyle )this.Properties[ GridReportStyle.BackgroundImageStylePropertyKey ] == value ) )
          return;

        this.Properties[ GridReportStyle.BackgroundImageStylePropertyKey ] = value;
        this.OnBackgroundImageStyleChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    public bool IsBackgroundImageStyleDefined
    {
      get
      {
        return this.Properties.Contains( GridReportStyle.BackgroundImageStylePropertyKey );
      }
    }

    public void ResetBackgroundImageStyle()
    {
      if( this.Properties.Contains( GridReportStyle.BackgroundImageStylePropertyKey ) )
      {
        this.Properties.Remove( GridReportStyle.BackgroundImageStylePropertyKey );
        this.OnBackgroundImageStyleChanged( EventArgs.Empty );
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeBackgroundImageStyle()
    {
      return this.IsBackgroundImageStyleDefined;
    }

    [Category( "Property Changed" ),
    Description( "Raised when the value of the BackgroundImageStyle property is changed" )]
    public event EventHandler BackgroundImageStyleChanged;

    protected virtual void OnBackgroundImageStyleChanged( EventArgs e )
    {
      if( this.BackgroundImageStyleChanged != null )
        this.BackgroundImageStyleChanged( this, e );
    }
    #endregion

    #region ColumnManagerRow Property
    private static readonly object ColumnManagerRowPropertyKey = new object();
    [Category( "Appearance" ),
    Description( "The report style of the ColumnManagerRows contained in the report." ),
    XmlIgnore(),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Content ),
    EndUserBrowsable( false ),
    TypeConverter( "Xceed.Grid.Design.BlankExpandableObjectConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )]
    public RowReportStyle ColumnManagerRow
    {
      get
      {
        // Lazy in the same way as the fixed rows of GridControlReportStyle: the first read stores
        // an empty RowReportStyle, so after any read IsColumnManagerRowDefined is true.
        if( this.Properties.Contains( GridReportStyle.ColumnManagerRowPropertyKey ) )
          return ( RowReportStyle )this.Properties[ GridReportStyle.ColumnManagerRowPropertyKey ];

        RowReportStyle columnManagerRow = new RowReportStyle();
        this.Properties[ GridReportStyle.ColumnManagerRowPropertyKey ] = columnManagerRow;
        return columnManagerRow;
      }
    }

    [Browsable( false )]
    public bool IsColumnManagerRowDefined
    {
      get
      {
        return this.Properties.Contains( GridReportStyle.ColumnManagerRowPropertyKey );
      }
    }

    public void ResetColumnManagerRow()
    {
      // The entry is removed silently; the next read of ColumnManagerRow creates a new empty
      // style.
      if( this.Properties.Contains( GridReportStyle.ColumnManagerRowPropertyKey ) )
        this.Properties.Remove( GridReportStyle.ColumnManagerRowPropertyKey );
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [
    Browsable( false ),
    XmlElement( "ColumnManagerRow" )
    ]
    public RowReportStyle XmlColumnManagerRow
    {
      get
      {
        // This guard keeps the serializer from creating an empty style through the lazy getter.
        if( !this.IsColumnManagerRowDefined )
          return null;

        return this.ColumnManagerRow;
      }
      set
      {
        if( value == null )
        {
          this.ResetColumnManagerRow();
        }
        else
        {
          // The XML serializer already created an instance
          this.Properties[ GridReportStyle.ColumnManagerRowPropertyKey ] = value;
        }
      }
    }
    #endregion

    #region DataRows Property
    private RowReportStyleList m_dataRows;
    [
    Category( "Appearance" ),
    Description( "The report styles of the DataRows contained in the report." ),
    Browsable( false )
    ]
    public RowReportStyleList DataRows
    {
      get
      {
        // The list is created on the first read of DataRows and stays null until then.
        if( m_dataRows == null )
          m_dataRows = new RowReportStyleList();

        return m_dataRows;
      }
    }

    [Browsable( false )]
    public int DataRowCount
    {
      get
      {
        // Reads the field rather than DataRows, so asking for the count never creates the list.
        if( m_dataRows != null )
          return m_dataRows.Count;

        return 0;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeDataRows()
    {
      // An empty list is not serialized, even one that has already been created.
      return ( this.DataRowCount > 0 );
    }

    #endregion

    #region DetailGrids Property
    private GridReportStyleList m_detailGrids;
    [
    Category( "Appearance" ),
    Description( "The report styles of the DetailGrids contained in the report." ),
    Browsable( false )
    ]
    public GridReportStyleList DetailGrids
    {
      get
      {
        // Created on first access, like DataRows.
        if( m_detailGrids == null )
          m_detailGrids = new GridReportStyleList();

        return m_detailGrids;
      }
    }

    [Browsable( false )]
    public int DetailGridCount
    {
      get
      {
        // Uses the field, so an untouched list reads as 0 and is not created.
        if( m_detailGrids != null )
          return m_detailGrids.Count;

        return 0;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeDetailGrids()
    {
      return ( this.DetailGridCount > 0 );
    }
    #endregion

    #region GroupLevels Property
    private GroupReportStyleList m_groupLevels;
    [
    Category( "Appearance" ),
    Description( "The report styles of the same level groups contained in the report." ),
    Browsable( false )
    ]
    public GroupReportStyleList GroupLevels
    {
      get
      {
        // Created on first access, like the other two lists.
        if( m_groupLevels == null )
          m_groupLevels = new GroupReportStyleList();

        return m_groupLevels;
      }
    }

    [Browsable( false )]
    public int GroupLevelCount
    {
      get
      {
        // Uses the field, so counting does not create the list.
        if( m_groupLevels != null )
          return m_groupLevels.Count;

        return 0;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeGroupLevels()
    {
      return ( this.GroupLevelCount > 0 );
    }
    #endregion

    #region TopMargin Property
    /// <summary>
    /// Redeclared with new only to attach the editor, display name and category; storage and change
    /// handling stay in the base.
    /// </summary>
    [
    Category( "Appearance" ),
    Description( "The height of the grid's top margin, in hundredths of an inch." ),
    Editor( "Xceed.Grid.Reporting.Design.UnitValueEditor, Xceed.Grid.v4.2,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6", typeof( System.Drawing.Design.UITypeEditor ) ),
    EndUserDisplayName( "Margin Above" ),
    EndUserGlobalBrowsable( false )
    ]
    public new int TopMargin
    {
      get
      {
        return base.TopMargin;
      }
      set
      {
        base.TopMargin = value;
      }
    }

    /// <summary>
    /// Supplies 5 as the default top margin for grid styles in place of the base class's default.
    /// </summary>
    protected override int DefaultTopMargin
    {
      get
      {
        return 5;
      }
    }
    #endregion

    #region BottomMargin Property
    [
    Category( "Appearance" ),
    Description( "The height of the grid's bottom margin, in hundredths of an inch." ),
    Editor( "Xceed.Grid.Reporting.Design.UnitValueEditor, Xceed.Grid.v4.2,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6", typeof( System.Drawing.Design.UITypeEditor ) ),
    EndUserDisplayName( "Margin Below" ),
    EndUserGlobalBrowsable( false )
    ]
    public new int BottomMargin
    {
      get
      {
        return base.BottomMargin;
      }
      set
      {
        base.BottomMargin = value;
      }
    }

    /// <summary>
    /// Grid styles also default to a bottom margin of 5, mirroring DefaultTopMargin.
    /// </summary>
    protected override int DefaultBottomMargin
    {
      get
      {
        return 5;
      }
    }
    #endregion

    #region Collapsed Property
    /// <summary>
    /// Passes through to the base but is hidden from browsing and designer serialization for grid
    /// styles.
    /// </summary>
    [
    Browsable( false ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
    EditorBrowsable( EditorBrowsableState.Never )
    ]
    public new bool Collapsed
    {
      get
      {
        return base.Collapsed;
      }
      set
      {
        base.Collapsed = value;
      }
    }
    #endregion

  }
}
