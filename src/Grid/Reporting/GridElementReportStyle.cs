/*
 * Holds the printing appearance of a report element (colors, font, alignment, trimming, wrapping,
 * clipping and visibility) as sparse values. Only properties that were explicitly assigned are
 * kept, each in a lazily created hashtable under its own private static key object. A missing
 * entry means "not defined", and the getter then falls back to a built-in default. Every property
 * follows the same cycle: the setter stores the value and raises its Changed event only when the
 * stored value actually differs, Reset removes the entry and raises the event only if one was
 * present, and IsDefined and ShouldSerialize report whether an entry exists. The
 * ICustomTypeDescriptor members hand property-grid lookups to TypeDescriptor and wrap each
 * property descriptor in EndUserPropertyDescriptor.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using Xceed.Utils.Collections;
using Xceed.Utils.XmlSerialization;
using System.Xml;
using System.Xml.Serialization;
using Xceed.Grid.Reporting.Design;

namespace Xceed.Grid.Reporting
{
  /// <summary>
  /// Each property is stored in the shared Properties table, so copying, clearing or serializing a
  /// style comes down to handling that table. Because undefined values are left out, a caller can
  /// tell "explicitly set to the default" apart from "never set" by using the IsDefined members.
  /// </summary>
  public class GridElementReportStyle : ICloneable, ICustomTypeDescriptor
  {
    #region Public Properties

    [Category( "Appearance" )]
    [Description("The background color of this report element.")]
    [EndUserDisplayName( "Background Color" )]
    [XmlIgnore]
    public Color BackColor
    {
      get
      {
        // The entry is looked up before casting, so an undefined BackColor comes back as
        // Color.Empty instead of failing on a null unbox.
        if( this.Properties.Contains( GridElementReportStyle.BackColorPropertyKey ) )
        {
          return ( Color )this.Properties[ GridElementReportStyle.BackColorPropertyKey ];
        }

        return Color.Empty;
      }
      set
      {
        // Color.Empty serves as the "undefined" marker: assigning it removes the entry through
        // ResetBackColor, which raises the event only if a color was stored, rather than storing
        // Empty.
        if( value.IsEmpty )
        {
          this.ResetBackColor();
        }
        else
        {
          // The value is written and BackColorChanged raised only when there was no entry yet or
          // the stored color differs. Assigning the same color twice therefore raises the event
          // once.
          if( !this.Properties.Contains( GridElementReportStyle.BackColorPropertyKey )
            || ( ( Color )this.Properties[ GridElementReportStyle.BackColorPropertyKey ] != value ) )
          {
            this.Properties[ GridElementReportStyle.BackColorPropertyKey ] = value;
            this.OnBackColorChanged( EventArgs.Empty );
          }
        }
      }
    }

    [Browsable( false )]
    public bool IsBackColorDefined
    {
      get
      {
        return this.Properties.Contains( GridElementReportStyle.BackColorPropertyKey );
      }
    }

    /// <summary>
    /// Removes the entry so the getter falls back to Color.Empty. If nothing is stored, it does
    /// nothing and raises no event. Designers find Reset methods by the Reset&lt;Name&gt; naming
    /// pattern.
    /// </summary>
    public void ResetBackColor()
    {
      if( this.Properties.Contains( GridElementReportStyle.BackColorPropertyKey ) )
      {
        this.Properties.Remove( GridElementReportStyle.BackColorPropertyKey );
        this.OnBackColorChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// This is private because BackColor is marked XmlIgnore; XML output goes through XmlBackColor
    /// and its public ShouldSerializeXmlBackColor instead.
    /// </summary>
    private bool ShouldSerializeBackColor()
    {
      return this.IsBackColorDefined;
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the BackColor property is changed" )]
    public event EventHandler BackColorChanged;

    /// <summary>
    /// Raised after the table has been updated, so handlers that read BackColor see the new value
    /// or the fallback.
    /// </summary>
    protected virtual void OnBackColorChanged( EventArgs e )
    {
      if( this.BackColorChanged != null )
      {
        this.BackColorChanged( this, e );
      }
    }


    /// <summary>
    /// XmlSerializer cannot write a Color directly, so this hidden wrapper is serialized as the
    /// BackColor element in its place. Its getter wraps Color.Empty when nothing is defined, but
    /// ShouldSerializeXmlBackColor then returns false and the element is left out.
    /// </summary>
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    [XmlElement( "BackColor" )]
    public XmlColor XmlBackColor
    {
      get
      {
        return new XmlColor( this.BackColor );
      }
      set
      {
        // On deserialization, the color goes through the BackColor setter, so an empty color
        // clears the entry instead of storing Empty, and BackColorChanged fires as it would for a
        // normal assignment.
        this.BackColor = value.ToColor();
      }
    }

    /// <summary>
    /// XmlSerializer and component designers look up ShouldSerialize&lt;Name&gt; methods by name,
    /// so renaming this method or the property silently changes what is written.
    /// </summary>
    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeXmlBackColor()
    {
      return this.ShouldSerializeBackColor();
    }

    [Category( "Appearance" )]
    [Description( "Indicates if partial lines should be clipped." )]
    [EndUserBrowsable( false )]
    public bool ClipPartialLine
    {
      get
      {
        // An undefined entry counts as true. For example, with no entry the result is true; after
        // setting false the stored false is returned. Only ResetClipPartialLine brings back the
        // implicit true.
        return !this.Properties.Contains( GridElementReportStyle.ClipPartialLinePropertyKey )
          || ( bool )this.Properties[ GridElementReportStyle.ClipPartialLinePropertyKey ];
      }
      set
      {
        // No value is treated as "undefined" here, unlike the colors and the font. Assigning true
        // to an undefined ClipPartialLine leaves the getter's result unchanged, yet it stores an
        // entry, raises ClipPartialLineChanged, and makes IsClipPartialLineDefined and
        // serialization true.
        if( !this.Properties.Contains( GridElementReportStyle.ClipPartialLinePropertyKey )
          || ( ( bool )this.Properties[ GridElementReportStyle.ClipPartialLinePropertyKey ] != value ) )
        {
          this.Properties[ GridElementReportStyle.ClipPartialLinePropertyKey ] = value;
          this.OnClipPartialLineChanged( EventArgs.Empty );
        }
      }
    }

    [Browsable( false )]
    public bool IsClipPartialLineDefined
    {
      get
      {
        return this.Properties.Contains( GridElementReportStyle.ClipPartialLinePropertyKey );
      }
    }

    public void ResetClipPartialLine()
    {
      if( this.Properties.Contains( GridElementReportStyle.ClipPartialLinePropertyKey ) )
      {
        this.Properties.Remove( GridElementReportStyle.ClipPartialLinePropertyKey );
        this.OnClipPartialLineChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeClipPartialLine()
    {
      return this.IsClipPartialLineDefined;
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the ClipPartialLine property is changed" )]
    public event EventHandler ClipPartialLineChanged;

    protected virtual void OnClipPartialLineChanged( EventArgs e )
    {
      if( this.ClipPartialLineChanged != null )
      {
        this.ClipPartialLineChanged( this, e );
      }
    }

    [Category( "Appearance" )]
    [Description( "The font used for this report element." )]
    [Localizable( true )]
    [XmlIgnore]
    public Font Font
    {
      get
      {
        if( this.Properties.Contains( GridElementReportStyle.FontPropertyKey ) )
        {
          return ( Font )this.Properties[ GridElementReportStyle.FontPropertyKey ];
        }

        return null;
      }
      set
      {
        // A null font clears the entry, so null is both the fallback the getter returns and the
        // way to undefine the font.
        if( value == null )
        {
          this.ResetFont();
        }
        else
        {
          // The stored Font is compared with the new one using != before it is replaced; the event
          // fires only when that comparison reports a difference.
          if( !this.Properties.Contains( GridElementReportStyle.FontPropertyKey )
            || ( ( Font )this.Properties[ GridElementReportStyle.FontPropertyKey ] != value ) )
          {
            this.Properties[ GridElementReportStyle.FontPropertyKey ] = value;
            this.OnFontChanged( EventArgs.Empty );
          }
        }
      }
    }

    [Browsable( false )]
    public bool IsFontDefined
    {
      get
      {
        return this.Properties.Contains( GridElementReportStyle.FontPropertyKey );
      }
    }

    public void ResetFont()
    {
      if( this.Properties.Contains( GridElementReportStyle.FontPropertyKey ) )
      {
        this.Properties.Remove( GridElementReportStyle.FontPropertyKey );
        this.OnFontChanged( EventArgs.Empty );
      }
    }

    private bool ShouldSerializeFont()
    {
      return this.IsFontDefined;
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the Font property is changed" )]
    public event EventHandler FontChanged;

    protected virtual void OnFontChanged( EventArgs e )
    {
      if( this.FontChanged != null )
      {
        this.FontChanged( this, e );
      }
    }

    /// <summary>
    /// Wraps the Font for XmlSerializer. IsNullable lets an element that is present but null reach
    /// the setter.
    /// </summary>
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    [XmlElement( "Font", IsNullable=true )]
    public XmlFont XmlFont
    {
      get
      {
        // When no font is defined this returns null, not an empty wrapper, which keeps the XML
        // round trip symmetric with the setter below.
        if( this.Font != null )
          return new XmlFont( this.Font );

        return null;
      }
      set
      {
        // A null wrapper becomes a null Font, which the Font setter turns into ResetFont. A
        // deserialized null element therefore undefines the font instead of storing anything.
        this.Font = ( value == null ) ? null : value.ToFont();
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeXmlFont()
    {
      return this.ShouldSerializeFont();
    }


    [Category( "Appearance" )]
    [Description( "The foreground color of this report element." )]
    [EndUserDisplayName( "Font Color" )]
    [XmlIgnore]
    public Color ForeColor
    {
      get
      {
        if( this.Properties.Contains( GridElementReportStyle.ForeColorPropertyKey ) )
        {
          return ( Color )this.Properties[ GridElementReportStyle.ForeColorPropertyKey ];
        }

        return Color.Empty;
      }
      set
      {
        // Same convention as BackColor: Color.Empty undefines the foreground color through
        // ResetForeColor.
        if( value.IsEmpty )
        {
          this.ResetForeColor();
        }
        else
        {
          if( !this.Properties.Contains( GridElementReportStyle.ForeColorPropertyKey )
            || ( ( Color )this.Properties[ GridElementReportStyle.ForeColorPropertyKey ] != value ) )
          {
            this.Properties[ GridElementReportStyle.ForeColorPropertyKey ] = value;
            this.OnForeColorChanged( EventArgs.Empty );
          }
        }
      }
    }

    [Browsable( false )]
    public bool IsForeColorDefined
    {
      get
      {
        return this.Properties.Contains( GridElementReportStyle.ForeColorPropertyKey );
      }
    }

    public void ResetForeColor()
    {
      if( this.Properties.Contains( GridElementReportStyle.ForeColorPropertyKey ) )
      {
        this.Properties.Remove( GridElementReportStyle.ForeColorPropertyKey );
        this.OnForeColorChanged( EventArgs.Empty );
      }
    }

    private bool ShouldSerializeForeColor()
    {
      return this.IsForeColorDefined;
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the ForeColor property is changed" )]
    public event EventHandler ForeColorChanged;

    protected virtual void OnForeColorChanged( EventArgs e )
    {
      if( this.ForeColorChanged != null )
      {
        this.ForeColorChanged( this, e );
      }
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

    [Localizable( true )]
    [Category( "Appearance" )]
    [Description("The horizontal alignment of this report element's content when the report is printed.")]
    [EndUserDisplayName( "Horizontal Alignment" )]
    public HorizontalAlignment HorizontalAlignment
    {
      get
      {
        if( this.Properties.Contains( GridElementReportStyle.HorizontalAlignmentPropertyKey ) )
        {
          return ( HorizontalAlignment )this.Properties[ GridElementReportStyle.HorizontalAlignmentPropertyKey ];
        }

        // When nothing is stored, the getter reports HorizontalAlignment.Default.
        return HorizontalAlignment.Default;
      }
      set
      {
        // Casting -1 to the enum is the sentinel that clears the entry. Any other value, including
        // HorizontalAlignment.Default, is stored and makes the property defined.
        if( value == ( HorizontalAlignment )( -1 ) )
        {
          this.ResetHorizontalAlignment();
        }
        else
        {
          if( !this.Properties.Contains( GridElementReportStyle.HorizontalAlignmentPropertyKey )
            || ( ( HorizontalAlignment )this.Properties[ GridElementReportStyle.HorizontalAlignmentPropertyKey ] != value ) )
          {
            this.Properties[ GridElementReportStyle.HorizontalAlignmentPropertyKey ] = value;
            this.OnHorizontalAlignmentChanged( EventArgs.Empty );
          }
        }
      }
    }

    [Browsable( false )]
    public bool IsHorizontalAlignmentDefined
    {
      get
      {
        return this.Properties.Contains( GridElementReportStyle.HorizontalAlignmentPropertyKey );
      }
    }

    public void ResetHorizontalAlignment()
    {
      if( this.Properties.Contains( GridElementReportStyle.HorizontalAlignmentPropertyKey ) )
      {
        this.Properties.Remove( GridElementReportStyle.HorizontalAlignmentPropertyKey );
        this.OnHorizontalAlignmentChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// This is public because HorizontalAlignment is serialized directly, with no Xml wrapper.
    /// </summary>
    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeHorizontalAlignment()
    {
      return this.IsHorizontalAlignmentDefined;
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the HorizontalAlignment property is changed" )]
    public event EventHandler HorizontalAlignmentChanged;

    protected virtual void OnHorizontalAlignmentChanged( EventArgs e )
    {
      if( this.HorizontalAlignmentChanged != null )
      {
        this.HorizontalAlignmentChanged( this, e );
      }
    }

    [Category( "Appearance" )]
    [Description("How text in this report element is trimmed if it exceeds the available space.")]
    [EndUserDisplayName( "Text Trimming Style" )]
    public StringTrimming Trimming
    {
      get
      {
        if( this.Properties.Contains( GridElementReportStyle.TrimmingPropertyKey ) )
          return ( StringTrimming )this.Properties[ GridElementReportStyle.TrimmingPropertyKey ];

        // The fallback trimming is EllipsisWord, and it is reported even though IsTrimmingDefined
        // is false.
        return StringTrimming.EllipsisWord;
      }
      set
      {
        // Every StringTrimming value is stored, including EllipsisWord, so assigning the fallback
        // explicitly makes the property defined and serialized. Only ResetTrimming removes it.
        if( !this.Properties.Contains( GridElementReportStyle.TrimmingPropertyKey )
          || ( ( StringTrimming )this.Properties[ GridElementReportStyle.TrimmingPropertyKey ] != value ) )
        {
          this.Properties[ GridElementReportStyle.TrimmingPropertyKey ] = value;
          this.OnTrimmingChanged( EventArgs.Empty );
        }
      }
    }

    [Browsable( false )]
    public bool IsTrimmingDefined
    {
      get
      {
        return this.Properties.Contains( GridElementReportStyle.TrimmingPropertyKey );
      }
    }

    public void ResetTrimming()
    {
      if( this.Properties.Contains( GridElementReportStyle.TrimmingPropertyKey ) )
      {
        this.Properties.Remove( GridElementReportStyle.TrimmingPropertyKey );
        this.OnTrimmingChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeTrimming()
    {
      return this.IsTrimmingDefined;
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the Trimming property is changed" )]
    public event EventHandler TrimmingChanged;

    protected virtual void OnTrimmingChanged( EventArgs e )
    {
      if( this.TrimmingChanged != null )
      {
        this.TrimmingChanged( this, e );
      }
    }

    [Localizable( true )]
    [Category( "Appearance" )]
    [Description("The vertical alignment of this report element's content when the report is printed.")]
    [EndUserDisplayName( "Vertical Alignment" )]
    public VerticalAlignment VerticalAlignment
    {
      get
      {
        if( this.Properties.Contains( GridElementReportStyle.VerticalAlignmentPropertyKey ) )
        {
          return ( VerticalAlignment )this.Properties[ GridElementReportStyle.VerticalAlignmentPropertyKey ];
        }

        return VerticalAlignment.Default;
      }
      set
      {
        // Same -1 sentinel as HorizontalAlignment: assigning (VerticalAlignment)(-1) removes the
        // entry instead of storing it.
        if( value == ( VerticalAlignment )( -1 ) )
        {
          this.ResetVerticalAlignment();
        }
        else
        {
          if( !this.Properties.Contains( GridElementReportStyle.VerticalAlignmentPropertyKey )
            || ( ( VerticalAlignment )this.Properties[ GridElementReportStyle.VerticalAlignmentPropertyKey ] != value ) )
          {
            this.Properties[ GridElementReportStyle.VerticalAlignmentPropertyKey ] = value;
            this.OnVerticalAlignmentChanged( EventArgs.Empty );
          }
        }
      }
    }

    [Browsable( false )]
    public bool IsVerticalAlignmentDefined
    {
      get
      {
        return this.Properties.Contains( GridElementReportStyle.VerticalAlignmentPropertyKey );
      }
    }

    public void ResetVerticalAlignment()
    {
      if( this.Properties.Contains( GridElementReportStyle.VerticalAlignmentPropertyKey ) )
      {
        this.Properties.Remove( GridElementReportStyle.VerticalAlignmentPropertyKey );
        this.OnVerticalAlignmentChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeVerticalAlignment()
    {
      return this.IsVerticalAlignmentDefined;
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the VerticalAlignment property is changed" )]
    public event EventHandler VerticalAlignmentChanged;

    protected virtual void OnVerticalAlignmentChanged( EventArgs e )
    {
      if( this.VerticalAlignmentChanged != null )
      {
        this.VerticalAlignmentChanged( this, e );
      }
    }

    [Category( "Appearance" )]
    [Description("Indicates whether the report element will be printed.")]
    [EndUserGlobalBrowsable( false )]
    public bool Visible
    {
      get
      {
        if( this.Properties.Contains( GridElementReportStyle.VisiblePropertyKey ) )
        {
          return ( bool )this.Properties[ GridElementReportStyle.VisiblePropertyKey ];
        }

        // The undefined case defers to the virtual DefaultVisible, so a derived style can make its
        // elements hidden unless they are explicitly shown.
        return this.DefaultVisible;
      }
      set
      {
        // The comparison is made against the stored entry only, not against DefaultVisible.
        // Assigning a value equal to the current fallback still stores it, raises VisibleChanged
        // and makes IsVisibleDefined true.
        if( !this.Properties.Contains( GridElementReportStyle.VisiblePropertyKey )
          || ( ( bool )this.Properties[ GridElementReportStyle.VisiblePropertyKey ] != value ) )
        {
          this.Properties[ GridElementReportStyle.VisiblePropertyKey ] = value;
          this.OnVisibleChanged( EventArgs.Empty );
        }
      }
    }
    
    [Browsable( false )]
    public bool IsVisibleDefined
    {
      get
      {
        return this.Properties.Contains( GridElementReportStyle.VisiblePropertyKey );
      }
    }

    public void ResetVisible()
    {
      if( this.Properties.Contains( GridElementReportStyle.VisiblePropertyKey ) )
      {
        this.Properties.Remove( GridElementReportStyle.VisiblePropertyKey );
        this.OnVisibleChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeVisible()
    {
      return this.IsVisibleDefined;
    }

    /// <summary>
    /// This base class returns true. It is consulted only while no Visible entry exists.
    /// </summary>
    protected virtual bool DefaultVisible
    {
      get
      {
        return true;
      }
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the Visible property is changed" )]
    public event EventHandler VisibleChanged;

    protected virtual void OnVisibleChanged( EventArgs e )
    {
      if( this.VisibleChanged != null )
      {
        this.VisibleChanged( this, e );
      }
    }

    [Category( "Appearance" )]
    [Description("Indicates whether the text of the report element should be wrapped when the report is printed.")]
    [EndUserDisplayName( "Word Wrap" )]
    public bool WordWrap
    {
      get
      {
        // Works the same way as ClipPartialLine: an undefined entry reads as true, and only a
        // stored false turns wrapping off.
        return !this.Properties.Contains( GridElementReportStyle.WordWrapPropertyKey )
          || ( bool )this.Properties[ GridElementReportStyle.WordWrapPropertyKey ];
      }
      set
      {
        // Assigning true to an undefined WordWrap changes no printed result but still adds an
        // entry and raises WordWrapChanged.
        if( !this.Properties.Contains( GridElementReportStyle.WordWrapPropertyKey )
          || ( ( bool )this.Properties[ GridElementReportStyle.WordWrapPropertyKey ] != value ) )
        {
          this.Properties[ GridElementReportStyle.WordWrapPropertyKey ] = value;
          this.OnWordWrapChanged( EventArgs.Empty );
        }
      }
    }

    [Browsable( false )]
    public bool IsWordWrapDefined
    {
      get
      {
        return this.Properties.Contains( GridElementReportStyle.WordWrapPropertyKey );
      }
    }

    public void ResetWordWrap()
    {
      if( this.Properties.Contains( GridElementReportStyle.WordWrapPropertyKey ) )
      {
        this.Properties.Remove( GridElementReportStyle.WordWrapPropertyKey );
        this.OnWordWrapChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool ShouldSerializeWordWrap()
    {
      return this.IsWordWrapDefined;
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the WordWrap property is changed" )]
    public event EventHandler WordWrapChanged;

    protected virtual void OnWordWrapChanged( EventArgs e )
    {
      if( this.WordWrapChanged != null )
      {
        this.WordWrapChanged( this, e );
      }
    }
    #endregion

    #region Protected Properties

    /// <summary>
    /// This is the single store behind every property of the class. It is protected, so derived
    /// styles can keep further entries under their own keys, and Reset and the copy constructor
    /// handle those entries along with the rest.
    /// </summary>
    protected IDictionary Properties
    {
      get
      {
        // Lazyly allocated
        if( m_properties == null )
          m_properties = new LightHashtable();

        // Reads go through here too, so a plain getter or IsDefined call allocates an empty table
        // the first time it runs.
        return m_properties;
      }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Drops the whole table at once, so every property returns to its fallback. No Changed events
    /// are raised, unlike the per-property Reset methods, so listeners are not notified. The next
    /// access through Properties allocates a fresh table.
    /// </summary>
    public void Reset()
    {
      m_properties = null;
    }

    /// <summary>
    /// Creates the copy through the protected copy constructor, so the result has the defined
    /// entries but none of this instance's event subscribers.
    /// </summary>
    public virtual object Clone()
    {
      return new GridElementReportStyle( this );
    }
    #endregion

    #region ICustomTypeDescriptor Members

    /// <summary>
    /// Passing true as the last argument tells TypeDescriptor to skip this object's own
    /// ICustomTypeDescriptor. Without it, these forwarding calls would lead straight back into
    /// these methods.
    /// </summary>
    TypeConverter ICustomTypeDescriptor.GetConverter()
    {
      return TypeDescriptor.GetConverter( this, true );
    }

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents( Attribute[] attributes )
    {
      return TypeDescriptor.GetEvents( this, attributes, true );
    }

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
    {
      return TypeDescriptor.GetEvents( this, true );
    }

    string ICustomTypeDescriptor.GetComponentName()
    {
            return TypeDescriptor.GetComponentName(this, true);
    }

    object ICustomTypeDescriptor.GetPropertyOwner( PropertyDescriptor pd )
    {
      // The style itself owns each wrapped property, so the property grid reads and writes values
      // directly on this instance.
      return this;
    }

    AttributeCollection ICustomTypeDescriptor.GetAttributes()
    {
      return TypeDescriptor.GetAttributes( this, true );
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties( Attribute[] attributes )
    {
      // Collects the normal reflected descriptors for the requested attributes, then replaces each
      // one with an EndUserPropertyDescriptor wrapper. The wrappers are returned in the same
      // order.
      PropertyDescriptorCollection propertyDescriptors = TypeDescriptor.GetProperties( this, attributes, true );
      // A new collection is built because the wrappers are substituted for the originals rather
      // than added to the reflected collection.
      PropertyDescriptorCollection endUserPropertyDescriptors = new PropertyDescriptorCollection( null );

      foreach( PropertyDescriptor propertyDescriptor in propertyDescriptors )
        endUserPropertyDescriptors.Add( new EndUserPropertyDescriptor( propertyDescriptor ) );

      return endUserPropertyDescriptors;

    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
    {
      // Same wrapping as the overload above, but with no attribute filter.
      PropertyDescriptorCollection propertyDescriptors = TypeDescriptor.GetProperties( this, true );
      PropertyDescriptorCollection endUserPropertyDescriptors = new PropertyDescriptorCollection( null );

      foreach( PropertyDescriptor propertyDescriptor in propertyDescriptors )
        endUserPropertyDescriptors.Add( new EndUserPropertyDescriptor( propertyDescriptor ) );

      return endUserPropertyDescriptors;
    }

    object ICustomTypeDescriptor.GetEditor( Type editorBaseType )
    {
      return TypeDescriptor.GetEditor( this, editorBaseType, true );
    }

    PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
    {
      return TypeDescriptor.GetDefaultProperty( this, true );
    }

    EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
    {
      return TypeDescriptor.GetDefaultEvent( this, true );
    }

    string ICustomTypeDescriptor.GetClassName()
    {
            return TypeDescriptor.GetClassName(this, true);
        }
        #endregion

        /// <summary>
        /// A new style starts with no table at all, so every property reports its fallback until
        /// something is assigned.
        /// </summary>
        public GridElementReportStyle()
        {
        }

        /// <summary>
        /// Used by Clone. Derived styles can call it to carry over the defined entries from another
        /// style.
        /// </summary>
        protected GridElementReportStyle( GridElementReportStyle gridElementReportStyle )
        {
            // The copy gets its table from the source table's Clone, or no table when the source
            // never allocated one. Events are not copied.
            m_properties =
              ( gridElementReportStyle.m_properties != null )
              ? ( LightHashtable )gridElementReportStyle.m_properties.Clone()
              : null;
        }


        // Since we can't ensure the order of evaluation of static member variable, as described
        // in the Riche 3rd edition book (p.254) we cannot use a static constructor for that purpose.
        private static readonly object BackColorPropertyKey = new object();
        /// <summary>
        /// Each key is a distinct object instance, and entries are found by that identity, so a key
        /// can only match its own property.
        /// </summary>
        private static readonly object ClipPartialLinePropertyKey = new object();
        private static readonly object FontPropertyKey = new object();
        private static readonly object ForeColorPropertyKey = new object();
        private static readonly object HorizontalAlignmentPropertyKey = new object();
        private static readonly object TrimmingPropertyKey = new object();
        private static readonly object VerticalAlignmentPropertyKey = new object();
        private static readonly object VisiblePropertyKey = new object();
        private static readonly object WordWrapPropertyKey = new object();

    /// <summary>
    /// A null value here means no property has been defined yet or Reset was called. All access
    /// goes through the Properties getter, which creates the table when needed.
    /// </summary>
    private Xceed.Utils.Collections.LightHashtable m_properties;
  }
}
