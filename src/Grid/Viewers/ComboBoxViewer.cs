/*
 * Shows a grid cell's value as text and an optional image looked up from a bound list, and edits
 * it through a WinComboBox when one is attached. A private DataBindingManager holds the list; each
 * time its data changes, a table mapping every value in the ValueMember field to its first row
 * index is rebuilt. GetTextCore and GetImageCore convert a cell value to that table's key type,
 * find the row, and expand DisplayFormat or read the ImageMember field there. Results are cached
 * per value and dropped whenever the data, DisplayFormat or ImageMember change. Most property
 * setters first pass the new value to the attached control, then update local state and raise the
 * matching change event.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Text;

using Xceed.Editors;
using Xceed.Utils;
using Xceed.Utils.Data;
using Xceed.UI;

namespace Xceed.Grid.Viewers
{
  public class ComboBoxViewer : TextViewer
  {
    //
    // Constructors/Destructor
    //
    public ComboBoxViewer()
    {
      // Builds the binding manager before anything else, because most members below dereference
      // m_dataBindingManager without a null check.
      this.Initialize();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the binding manager exists before ValueMember and
    /// SetDataBinding use it. ValueMember is assigned before the binding is set.
    /// </summary>
    public ComboBoxViewer( object dataSource, string dataMember, string valueMember )
      : this()
    {
      this.ValueMember = valueMember;

      this.SetDataBinding( dataSource, dataMember );
    }

    public ComboBoxViewer( object dataSource, string dataMember, string valueMember, string displayFormat )
      : this( dataSource, dataMember, valueMember )
    {
      this.DisplayFormat = displayFormat;
    }

    /// <summary>
    /// Applies the image settings after the binding and DisplayFormat chain, so the image size,
    /// area and member are stored in this order once the list is bound.
    /// </summary>
    public ComboBoxViewer( object dataSource, string dataMember, string valueMember, string imageMember,
      ImageArea imageArea, System.Drawing.Size imageSize, string displayFormat )
      : this( dataSource, dataMember, valueMember, displayFormat )
    {
      this.ImageMember = imageMember;
      this.ImageSize = imageSize;
      this.ImageArea = imageArea;
    }

    /// <summary>
    /// DisplayFormat and ValueMember are assigned here before Initialize has run, while
    /// m_dataBindingManager is still null; the ValueMember setter tolerates this through its null
    /// check and skips the index rebuild. The binding manager is then bound to the control's own
    /// source and member, without going through SetDataBinding, so no DataSourceChanged or
    /// DataMemberChanged event is raised.
    /// </summary>
    public ComboBoxViewer( WinComboBox control )
      : base( control )
    {
      this.DisplayFormat = control.DisplayFormat;
      this.ValueMember = control.ValueMember;

      this.Initialize();

      m_dataBindingManager.SetDataBinding( control.DataSource, control.DataMember );
    }

    /// <summary>
    /// Creates the binding manager with its own BindingContext and subscribes to DataChanged, which
    /// drives every rebuild of the value-to-row index and every clearing of the text and image
    /// caches.
    /// </summary>
    private void Initialize()
    {
      m_dataBindingManager = new DataBindingManager();
      m_dataBindingManager.BindingContext = new System.Windows.Forms.BindingContext();
      m_dataBindingManager.DataChanged +=
        new Xceed.Utils.Data.DataChangedEventHandler( this.DataBindingManager_DataChanged );
    }

    /// <summary>
    /// Nulling the manager after disposing it makes a second Dispose(true) skip it instead of
    /// disposing it twice.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if( m_dataBindingManager != null )
        {
          m_dataBindingManager.Dispose();
          m_dataBindingManager = null;
        }
      }

      base.Dispose( disposing );
    }


    //
    // Properties
    //

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    new public string Mask
    {
      get
      {
        return base.Mask;
      }
      set
      {
        base.Mask = value;
      }
    }

    /// <summary>
    /// Mask, PasswordChar and their reset methods and events are redeclared with new only to hide
    /// them from the designer and IntelliSense; each simply forwards to the base member.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    new public void ResetMask()
    {
      base.ResetMask();
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    new public event System.EventHandler MaskChanged
    {
      add
      {
        base.MaskChanged += value;
      }
      remove
      {
        base.MaskChanged -= value;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    new public char PasswordChar
    {
      get
      {
        return base.PasswordChar;
      }
      set
      {
        base.PasswordChar = value;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    new public void ResetPasswordChar()
    {
      base.ResetPasswordChar();
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    new public event System.EventHandler PasswordCharChanged
    {
      add
      {
        base.PasswordCharChanged += value;
      }
      remove
      {
        base.PasswordCharChanged -= value;
      }
    }

    /// <summary>
    /// Changing the source keeps the current DataMember: the manager is rebound with the new source
    /// and the old member.
    /// </summary>
    [Description( "The data source used to populate the ComboBoxViewer." )]
    [RefreshProperties( RefreshProperties.Repaint )]
    [DefaultValue( null )]
    [Category( "Data" )]
    [TypeConverter( "System.Windows.Forms.Design.DataSourceConverter, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" )]
    public object DataSource
    {
      get
      {
        return m_dataBindingManager.DataSource;
      }
      set
      {
        // The control is null when the base control is not a WinComboBox, so the viewer then keeps
        // only its own binding.
        if( this.Control != null )
        {
          this.Control.DataSource = value;
        }

        m_dataBindingManager.SetDataBinding( value, m_dataBindingManager.DataMember );

        this.OnDataSourceChanged( System.EventArgs.Empty );
      }
    }

    [Description( "Raised when the value of the DataSource property is changed." )]
    [Category( "Property Changed" )]
    public event EventHandler DataSourceChanged
    {
      add
      {
        this.Events.AddHandler( DataSourceChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( DataSourceChangedEventKey, value );
      }
    }

    /// <summary>
    /// RaiseEvent looks up the handlers stored under the key in the Events list filled by the
    /// DataSourceChanged accessors.
    /// </summary>
    protected internal virtual void OnDataSourceChanged( System.EventArgs e )
    {
      this.RaiseEvent( DataSourceChangedEventKey, e );
    }

    /// <summary>
    /// Changing the member keeps the current data source; both are passed together to
    /// SetDataBinding.
    /// </summary>
    [Description( "The specific table in the data source." )]
    [RefreshProperties( RefreshProperties.Repaint )]
    [DefaultValue( "" )]
    [Category( "Data" )]
    [Editor( "System.Windows.Forms.Design.DataMemberListEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof( UITypeEditor ) )]
    public string DataMember
    {
      get
      {
        return m_dataBindingManager.DataMember;
      }
      set
      {
        if( this.Control != null )
        {
          this.Control.DataMember = value;
        }

        m_dataBindingManager.SetDataBinding( m_dataBindingManager.DataSource, value );

        this.OnDataMemberChanged( System.EventArgs.Empty );
      }
    }

    [Description( "Raised when the value of the DataMember property is changed." )]
    [Category( "Property Changed" )]
    public event EventHandler DataMemberChanged
    {
      add
      {
        this.Events.AddHandler( DataMemberChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( DataMemberChangedEventKey, value );
      }
    }

    protected internal virtual void OnDataMemberChanged( System.EventArgs e )
    {
      this.RaiseEvent( DataMemberChangedEventKey, e );
    }

    /// <summary>
    /// Names the list field whose values are matched against cell values; it decides which field
    /// the value-to-row index is built from.
    /// </summary>
    [Description( "Specifies the field of the data source from which to draw the value." )]
    [MergableProperty( false )]
    [Category( "Data" )]
    [TypeConverter( "Xceed.Grid.Design.ValueMemberConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )]
    public string ValueMember
    {
      get
      {
        // A stored null means the property was never set, so the getter falls back to
        // DefaultValueMember, an empty string here.
        object val = this.GetPropertyValue( ComboBoxViewer.ValueMemberPropertyKey );

        if( val != null )
          return (string)val;

        return this.DefaultValueMember;
      }
      set
      {
        if( this.Control != null )
        {
          this.Control.ValueMember = value;
        }

        // Null is refused rather than treated as a reset; ResetValueMember removes the local value
        // instead.
        if( value == null )
        {
          throw new ArgumentNullException( "ValueMember" );
        }

        // The comparison is with the stored local value only, so assigning an empty string while
        // nothing is stored still stores it and raises the event.
        if( value.Equals( this.GetPropertyValue( ComboBoxViewer.ValueMemberPropertyKey ) ) )
        {
          // No need to reset the local value since it is already the same one...
          return;
        }

        this.Properties[ ComboBoxViewer.ValueMemberPropertyKey ] = value;

        // The manager is null while the WinComboBox constructor assigns ValueMember, before
        // Initialize runs. Otherwise the index is rebuilt at once by calling the DataChanged
        // handler with a Reset, since a new key field invalidates the index and both caches.
        if( m_dataBindingManager != null )
        {
          DataBindingManager_DataChanged( m_dataBindingManager,
            new DataChangedEventArgs( DataChangeType.Reset, -1, -1 ) );
        }

        this.OnValueMemberChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// Empty by default, which leaves the index null until a ValueMember is set, so display text is
    /// empty and no image is found.
    /// </summary>
    protected virtual string DefaultValueMember
    {
      get
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Does nothing locally when no value is stored, so no rebuild and no event happen on a
    /// redundant reset; the control is reset either way.
    /// </summary>
    public void ResetValueMember()
    {
      if( this.Control != null )
      {
        this.Control.ResetValueMember();
      }

      if( this.IsPropertyDefined( ComboBoxViewer.ValueMemberPropertyKey ) )
      {
        this.RemovePropertyValue( ComboBoxViewer.ValueMemberPropertyKey );

        if( m_dataBindingManager != null )
        {
          DataBindingManager_DataChanged( m_dataBindingManager,
            new DataChangedEventArgs( DataChangeType.Reset, -1, -1 ) );
        }

        this.OnValueMemberChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// Used by the designer's serializer: only a locally stored value is written.
    /// </summary>
    internal bool ShouldSerializeValueMember()
    {
      return this.IsPropertyDefined( ComboBoxViewer.ValueMemberPropertyKey );
    }

    [Description( "Raised when the value of the ValueMember property is changed." )]
    [Category( "Property Changed" )]
    public event EventHandler ValueMemberChanged
    {
      add
      {
        this.Events.AddHandler( ComboBoxViewer.ValueMemberChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ComboBoxViewer.ValueMemberChangedEventKey, value );
      }
    }

    protected virtual void OnValueMemberChanged( System.EventArgs e )
    {
      this.RaiseEvent( ComboBoxViewer.ValueMemberChangedEventKey, e );
    }

    /// <summary>
    /// A template of literal text and %FieldName% tokens expanded against the matched row; %%
    /// yields a single percent sign.
    /// </summary>
    [Description( "The format with which the selected item is displayed in the ComboBoxViewer." )]
    [AmbientValue( null )]
    [Category( "Appearance" )]
    public string DisplayFormat
    {
      get
      {
        object val = this.GetPropertyValue( ComboBoxViewer.DisplayFormatPropertyKey );

        if( val != null )
          return (string)val;

        return this.DefaultDisplayFormat;
      }
      set
      {
        if( this.Control != null )
        {
          this.Control.DisplayFormat = value;
        }

        // Null means go back to the default, which is built from the bound fields.
        if( value == null )
        {
          this.ResetDisplayFormat();
          return;
        }

        if( value.Equals( this.GetPropertyValue( ComboBoxViewer.DisplayFormatPropertyKey ) ) )
        {
          // No need to reset the local value since it is already the same one...
          return;
        }

        // Validate the DisplayFormat property.
        int nDouble = 0;
        // Counts every percent sign. With an odd count one token can never close; for example
        // "%Name% (%Id%)" has four and passes, while "%Name" has one and throws.
        foreach( char c in value.ToCharArray() )
        {
          if( c == '%' )
            nDouble++;
        }

        if( nDouble % 2 != 0 )
        {
          throw new ArgumentException( "The DisplayFormat property must contain an even number of percent (%) characters.", "DisplayFormat" );
        }

        // Stored text is cached per format, so changing the format drops the text cache; the image
        // cache is unaffected.
        this.Properties[ ComboBoxViewer.DisplayFormatPropertyKey ] = value;
        m_displayTextDictionary = null;

        this.OnDisplayFormatChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// Built from the bound fields at each read, so it follows the current binding. Fields A and B
    /// give "%A%, %B%"; with no fields the result is an empty string.
    /// </summary>
    protected virtual string DefaultDisplayFormat
    {
      get
      {
        StringBuilder builder = new StringBuilder();
        Xceed.Utils.Data.DataBindingManager.FieldDescriptor[] fields = m_dataBindingManager.Fields;
        for( int i = 0; i < fields.Length; i++ )
        {
          if( builder.Length > 0 )
          {
            builder.Append( ", " );
          }

          builder.Append( '%' );
          builder.Append( fields[ i ].Name );
          builder.Append( '%' );
        }

        return builder.ToString();
      }
    }

    /// <summary>
    /// Clears the text cache only when a local format was stored, because only then does the
    /// effective format change.
    /// </summary>
    public void ResetDisplayFormat()
    {
      if( this.Control != null )
      {
        this.Control.ResetDisplayFormat();
      }

      if( this.IsPropertyDefined( ComboBoxViewer.DisplayFormatPropertyKey ) )
      {
        this.RemovePropertyValue( ComboBoxViewer.DisplayFormatPropertyKey );
        m_displayTextDictionary = null;

        this.OnDisplayFormatChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// Only a locally stored format is serialized; the default is rebuilt from the fields each time
    /// it is read.
    /// </summary>
    private bool ShouldSerializeDisplayFormat()
    {
      return this.IsPropertyDefined( ComboBoxViewer.DisplayFormatPropertyKey );
    }

    [Description( "Raised when the value of the DisplayFormat property is changed." )]
    [Category( "Property Changed" )]
    public event EventHandler DisplayFormatChanged
    {
      add
      {
        this.Events.AddHandler( ComboBoxViewer.DisplayFormatChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ComboBoxViewer.DisplayFormatChangedEventKey, value );
      }
    }

    protected virtual void OnDisplayFormatChanged( System.EventArgs e )
    {
      this.RaiseEvent( ComboBoxViewer.DisplayFormatChangedEventKey, e );
    }

    /// <summary>
    /// Names the list field holding each row's image; an empty name turns image lookup off.
    /// </summary>
    [MergableProperty( false )]
    [TypeConverter( "Xceed.Grid.Design.ImageMemberConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )]
    public string ImageMember
    {
      get
      {
        object val = this.GetPropertyValue( ComboBoxViewer.ImageMemberPropertyKey );

        if( val != null )
          return (string)val;

        return this.DefaultImageMember;
      }
      set
      {
        // Unlike DisplayFormat, null is refused here; ResetImageMember is the way back to the
        // default.
        if( value == null )
        {
          throw new ArgumentNullException( "ImageMember" );
        }

        if( value.Equals( this.GetPropertyValue( ComboBoxViewer.ImageMemberPropertyKey ) ) )
        {
          // No need to reset the local value since it is already the same one...
          return;
        }

        this.Properties[ ComboBoxViewer.ImageMemberPropertyKey ] = value;
        // Cached images belong to the old field, so the image cache is dropped.
        m_displayImageDictionary = null;

        this.OnImageMemberChanged( EventArgs.Empty );
      }
    }

    protected virtual string DefaultImageMember
    {
      get
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Removes the local value and drops the image cache, raising the event only when a value was
    /// actually stored.
    /// </summary>
    public void ResetImageMember()
    {
      if( this.IsPropertyDefined( ComboBoxViewer.ImageMemberPropertyKey ) )
      {
        this.RemovePropertyValue( ComboBoxViewer.ImageMemberPropertyKey );
        m_displayImageDictionary = null;

        this.OnImageMemberChanged( EventArgs.Empty );
      }
    }

    internal bool ShouldSerializeImageMember()
    {
      return this.IsPropertyDefined( ComboBoxViewer.ImageMemberPropertyKey );
    }

    [Description( "Raised when the value of the ImageMember property is changed." )]
    [Category( "Property Changed" )]
    public event EventHandler ImageMemberChanged
    {
      add
      {
        this.Events.AddHandler( ComboBoxViewer.ImageMemberChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ComboBoxViewer.ImageMemberChangedEventKey, value );
      }
    }

    protected virtual void OnImageMemberChanged( System.EventArgs e )
    {
      this.RaiseEvent( ComboBoxViewer.ImageMemberChangedEventKey, e );
    }

    /// <summary>
    /// ImageAlignment and the other image members below are redeclared with new and Browsable(true)
    /// so they show in the designer for this viewer; each forwards to the base. Their
    /// ShouldSerialize methods write a value only when it differs from the default.
    /// </summary>
    [Description( "The alignment of the image in the ImageArea." )]
    [Localizable( true )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
    [Category( "Appearance" )]
    [Browsable( true )]
    new public ViewerImageAlignment ImageAlignment
    {
      get
      {
        return base.ImageAlignment;
      }
      set
      {
        base.ImageAlignment = value;
      }
    }

    new public void ResetImageAlignment()
    {
      base.ResetImageAlignment();
    }

    /// <summary>
    /// Compares with the overridden DefaultImageAlignment, which is TopLeft here, so TopLeft is not
    /// serialized.
    /// </summary>
    private bool ShouldSerializeImageAlignment()
    {
      return ( this.ImageAlignment != this.DefaultImageAlignment );
    }

    [Description( "Raised when the value of the ImageAlignment property is changed." )]
    [Category( "Property Changed" )]
    [Browsable( true )]
    new public event EventHandler ImageAlignmentChanged
    {
      add
      {
        base.ImageAlignmentChanged += value;
      }
      remove
      {
        base.ImageAlignmentChanged -= value;
      }
    }

    /// <summary>
    /// Image members forward to the base class; the area decides where in the cell the looked-up
    /// image is drawn.
    /// </summary>
    [Description( "The area where the viewer's image is displayed." )]
    [Category( "Appearance" )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
    [Browsable( true )]
    new public ImageArea ImageArea
    {
      get
      {
        return base.ImageArea;
      }
      set
      {
        base.ImageArea = value;
      }
    }

    new public void ResetImageArea()
    {
      base.ResetImageArea();
    }

    private bool ShouldSerializeImageArea()
    {
      return ( this.ImageArea != this.DefaultImageArea );
    }

    [Description( "Raised when the value of the ImageArea property is changed." )]
    [Category( "Property Changed" )]
    [Browsable( true )]
    new public event EventHandler ImageAreaChanged
    {
      add
      {
        base.ImageAreaChanged += value;
      }
      remove
      {
        base.ImageAreaChanged -= value;
      }
    }

    /// <summary>
    /// Forwards to the base; serialized only when it differs from the base default padding.
    /// </summary>
    [Description( "The padding surrounding the viewer's image." )]
    [Category( "Appearance" )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
    [Browsable( true )]
    new public Xceed.UI.Margins ImagePadding
    {
      get
      {
        return base.ImagePadding;
      }
      set
      {
        base.ImagePadding = value;
      }
    }

    new public void ResetImagePadding()
    {
      base.ResetImagePadding();
    }

    private bool ShouldSerializeImagePadding()
    {
      return ( this.ImagePadding != this.DefaultImagePadding );
    }

    [Description( "Raised when the value of the ImagePadding property is changed." )]
    [Category( "Property Changed" )]
    [Browsable( true )]
    new public event EventHandler ImagePaddingChanged
    {
      add
      {
        base.ImagePaddingChanged += value;
      }
      remove
      {
        base.ImagePaddingChanged -= value;
      }
    }

    /// <summary>
    /// Forwards to the base; serialized only when it differs from the base default size.
    /// </summary>
    [Description( "The size of the viewer's image." )]
    [Category( "Appearance" )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
    [Browsable( true )]
    new public System.Drawing.Size ImageSize
    {
      get
      {
        return base.ImageSize;
      }
      set
      {
        base.ImageSize = value;
      }
    }

    new public void ResetImageSize()
    {
      base.ResetImageSize();
    }

    private bool ShouldSerializeImageSize()
    {
      return ( this.ImageSize != this.DefaultImageSize );
    }

    [Description( "Raised when the value of the ImageSize property is changed." )]
    [Category( "Property Changed" )]
    [Browsable( true )]
    new public event EventHandler ImageSizeChanged
    {
      add
      {
        base.ImageSizeChanged += value;
      }
      remove
      {
        base.ImageSizeChanged -= value;
      }
    }

    /// <summary>
    /// Forwards to the base; serialized only when it differs from the base default style.
    /// </summary>
    [Description( "Indicates the style with which the image is displayed." )]
    [Localizable( true )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
    [Category( "Appearance" )]
    [Browsable( true )]
    new public ImageStyle ImageStyle
    {
      get
      {
        return base.ImageStyle;
      }
      set
      {
        base.ImageStyle = value;
      }
    }

    new public void ResetImageStyle()
    {
      base.ResetImageStyle();
    }

    private bool ShouldSerializeImageStyle()
    {
      return ( this.ImageStyle != this.DefaultImageStyle );
    }

    [Description( "Raised when the value of the ImageStyle property is changed." )]
    [Category( "Property Changed" )]
    [Browsable( true )]
    new public event EventHandler ImageStyleChanged
    {
      add
      {
        base.ImageStyleChanged += value;
      }
      remove
      {
        base.ImageStyleChanged -= value;
      }
    }

    /// <summary>
    /// Forwards to the base; serialized only when it differs from the base default.
    /// </summary>
    [Description( "Indicates if the image should preserve its aspect ratio." )]
    [Category( "Appearance" )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
    [Browsable( true )]
    new public bool PreserveImageAspectRatio
    {
      get
      {
        return base.PreserveImageAspectRatio;
      }
      set
      {
        base.PreserveImageAspectRatio = value;
      }
    }

    new public void ResetPreserveImageAspectRatio()
    {
      base.ResetPreserveImageAspectRatio();
    }

    private bool ShouldSerializePreserveImageAspectRatio()
    {
      return ( this.PreserveImageAspectRatio != this.DefaultPreserveImageAspectRatio );
    }

    [Description( "Raised when the value of the PreserveImageAspectRatio property is changed." )]
    [Category( "Property Changed" )]
    [Browsable( true )]
    new public event EventHandler PreserveImageAspectRatioChanged
    {
      add
      {
        base.PreserveImageAspectRatioChanged += value;
      }
      remove
      {
        base.PreserveImageAspectRatioChanged -= value;
      }
    }

    /// <summary>
    /// Yields null when the viewer has no control or its control is not a WinComboBox; many members
    /// use that null to skip the control.
    /// </summary>
    [Browsable( false )]
    new public WinComboBox Control
    {
      get
      {
        return base.Control as WinComboBox;
      }
    }


    //
    // Methods
    //
    public void SetDataBinding( object dataSource, string dataMember )
    {
      // Passes the source and member to the control, if any, then rebinds the manager and raises
      // both change events, even when neither value changed.
      if( this.Control != null )
      {
        this.Control.SetDataBinding( dataSource, dataMember );
      }

      m_dataBindingManager.SetDataBinding( dataSource, dataMember );

      this.OnDataSourceChanged( EventArgs.Empty );
      this.OnDataMemberChanged( EventArgs.Empty );
    }

    /// <summary>
    /// Inheritance of this method is limited by a strong-name demand; it is hidden from
    /// IntelliSense.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    [StrongNameIdentityPermission( SecurityAction.InheritanceDemand, PublicKey = "002400000480000094000000060200000024000052534131000400000100010071E9D3E8FB4B521B04EA8F76D94C5FE657793FF51E88DD9DD1AD6D056525454770A74B63478A1B63ED2AD979E65BEE25DE44BA686242CE430F0C7DF1475C18BEB5467555F740961A969E5E411CA4567C73B471F32815041356C9A106309D46EF9F232CB4BB0B0746475B5DB8CE1D4FCF17D99A80A0F7205DFD03D43B109583C2" )]
    public System.Collections.ArrayList GetColumnNames()
    {
      // With a WinComboBox the names come from its column list; otherwise from the fields of the
      // viewer's own binding.
      System.Collections.ArrayList columnNames = new System.Collections.ArrayList();
      WinComboBox control = this.Control;

      if( control != null )
      {
        // If the underlying control is a ComboBox, use its columns' name.
        foreach( ColumnInfo column in control.Columns )
        {
          columnNames.Add( column.Name );
        }
      }
      else
      {
        // If the underlying control is a TextBox, use the field's name.
        foreach( DataBindingManager.FieldDescriptor field in m_dataBindingManager.Fields )
        {
          columnNames.Add( field.Name );
        }
      }

      return columnNames;
    }

    /// <summary>
    /// Overrides the base default so images sit at the top left unless set otherwise.
    /// </summary>
    protected override ViewerImageAlignment DefaultImageAlignment
    {
      get
      {
        return ViewerImageAlignment.TopLeft;
      }
    }

    /// <summary>
    /// Loads a cell value into the WinComboBox: null-like values clear it, an empty ValueMember
    /// shows plain text, otherwise the value is converted to the value column's type and selected.
    /// </summary>
    protected override void SetControlValueCore( Cell cell )
    {
      WinComboBox control = this.Control;
      object val = cell.Value;

      // DBNull and the cell's own NullValue count as null too, so all three clear both the
      // selection and the text.
      if( val == null || val == System.DBNull.Value || val.Equals( cell.NullValue ) )
      {
        control.SelectedItem = null;
        control.TextBoxArea.RawText = string.Empty;

        return;
      }

      // With no ValueMember, the value is shown as plain text instead of being matched to an item.
      if( control.ValueMember == string.Empty )
      {
        control.SelectedItem = null;
        control.TextBoxArea.RawText = (string)Xceed.Utils.XceedConvert.ChangeType(
          val, typeof( string ), cell.FormatProvider );
        return;
      }

      // Looks up the drop-down column named by the control's ValueMember so the cell value can
      // first be converted to that column's data type.
      Column valueColumn = control.DropDownControl.Columns[ control.ValueMember ];
      if( valueColumn != null )
      {
        try
        {
          // Conversion matters because selection matches by value and type; for example a cell
          // holding the string "5" is converted to an int 5 before it is assigned to an int
          // column.
          control.SelectedValue = Xceed.Utils.XceedConvert.ChangeType(
            val, valueColumn.DataType, cell.FormatProvider );
        }
        catch( FormatException )
        {
          // Free text that the column's type cannot hold matches no item.
          if( !control.AllowFreeText )
            throw;

          control.SelectedItem = null;
        }
      }
      else
      {
        // With no such column, the raw value is assigned unchanged.
        control.SelectedValue = val;
      }

      // When nothing matched but free text is allowed, the value's string form is put in the text
      // area so it is still shown.
      if( ( control.SelectedValue == null ) && ( control.AllowFreeText ) )
      {
        control.TextBoxArea.RawText = (string)Xceed.Utils.XceedConvert.ChangeType(
          val, typeof( string ), cell.FormatProvider );
      }
    }

    /// <summary>
    /// Appearance setup is shared with ComboBoxEditor so the viewer and the editor look the same.
    /// </summary>
    protected override void SetControlAppearanceCore( Cell cell )
    {
      Xceed.Grid.Editors.ComboBoxEditor.CommonSetControlAppearance( this.Control, cell );
    }

    /// <summary>
    /// Returns the display text for a value, using the text cache first. An unbound manager gives
    /// empty text.
    /// </summary>
    protected override string GetTextCore( object value, CellTextFormatInfo formatInfo,
    GridElement gridElement )
    {
      if( !m_dataBindingManager.Bound )
      {
        return string.Empty;
      }

      string result;
      // A Hashtable cannot take a null key, so null is stored under the private NullKey sentinel.
      object key = ( value == null ) ? ComboBoxViewer.NullKey : value;

      // A cache hit needs a non-null string; otherwise the text is formatted again.
      if( m_displayTextDictionary != null )
      {
        result = m_displayTextDictionary[ key ] as string;

        if( result != null )
        {
          return result;
        }
      }

      if( m_displayTextDictionary == null )
      {
        m_displayTextDictionary = new System.Collections.Hashtable();
      }

      // Value wasn't there; format the text and add it to the dictionary.
      result = this.FormatValueToDisplayText( value, formatInfo );
      // Add is reached only after a miss, so the key is new unless a null text was stored for it
      // earlier.
      m_displayTextDictionary.Add( key, result );

      return result;
    }

    /// <summary>
    /// Mirrors GetTextCore for images, except that Contains is used so a null image (no match) is
    /// cached as well and not looked up again.
    /// </summary>
    protected override Image GetImageCore( object value, CellImageFormatInfo formatInfo,
    GridElement gridElement )
    {
      if( !m_dataBindingManager.Bound )
      {
        return null;
      }

      Image result;
      object key = ( value == null ) ? ComboBoxViewer.NullKey : value;

      if( m_displayImageDictionary != null && m_displayImageDictionary.Contains( key ) )
      {
        return m_displayImageDictionary[ key ] as Image;
      }

      if( m_displayImageDictionary == null )
      {
        m_displayImageDictionary = new System.Collections.Hashtable();
      }

      // Value wasn't there; get the image and add it to the dictionary.
      result = this.FormatValueToDisplayImage( value, formatInfo );
      m_displayImageDictionary.Add( key, result );

      return result;
    }

    /// <summary>
    /// Runs on every data change and on ValueMember changes. It drops both caches and rebuilds the
    /// value-to-first-row index from the ValueMember field.
    /// </summary>
    private void DataBindingManager_DataChanged( object sender, Xceed.Utils.Data.DataChangedEventArgs e )
    {
      // The row count sizes the new table and bounds the scan below.
      int count = m_dataBindingManager.RowCount;
      Xceed.Utils.Data.DataBindingManager.FieldDescriptor valueMemberField =
        m_dataBindingManager.GetField( this.ValueMember );

      m_displayTextDictionary = null;
      m_displayImageDictionary = null;

      // Without a matching field there is no index; the format methods then return empty text and
      // no image.
      if( valueMemberField == null )
      {
        m_indexDictionary = null;
        m_indexDataType = null;
        return;
      }

      m_indexDictionary = new System.Collections.Hashtable( count );

      // Rebuild the dictionary.
      Type dataType = valueMemberField.DataType;
      // A Nullable field type is unwrapped, so an int? field gives int and lookup keys are
      // converted to int.
      Type nullableDataType = Nullable.GetUnderlyingType( dataType );

      // The chosen type is what cell values are converted to before lookup, because Hashtable keys
      // match by Equals and a boxed long 5 does not equal a boxed int 5.
      m_indexDataType = ( nullableDataType != null ) ? nullableDataType : dataType;

      Xceed.Utils.Data.DataStore dataStore = valueMemberField.DataStore;
      System.Diagnostics.Debug.Assert( dataStore != null );

      for( int i = 0; i < count; i++ )
      {
        // Rows with values 5, 7 and 5 give {5→0, 7→1}; a null row value goes under NullKey.
        object val = dataStore.GetData( i );
        if( val == null )
          val = ComboBoxViewer.NullKey;

        // A value held by several rows maps to the first of them, the item that SelectedValue
        // picks; Hashtable.Add would throw on the repeated key.
        if( !m_indexDictionary.Contains( val ) )
          m_indexDictionary.Add( val, i );
      }
    }

    /// <summary>
    /// Finds the row for a value and returns that row's ImageMember data as an image, or null when
    /// there is no index, no image member, no matching row or no such field.
    /// </summary>
    private System.Drawing.Image FormatValueToDisplayImage( object value,
    CellImageFormatInfo formatInfo )
    {
      string imageMember = this.ImageMember;
      if( ( m_indexDictionary == null ) || ( imageMember == string.Empty ) )
      {
        return null;
      }

      // Get the key from the dictionary.
      object key;
      // The same null rules as SetControlValueCore apply, using the format info's NullValue, so
      // null-like values find the row stored under NullKey.
      if( ( value == null ) || ( value == System.DBNull.Value ) ||
        value.Equals( formatInfo.NullValue ) )
      {
        key = ComboBoxViewer.NullKey;
      }
      else if( m_indexDataType != Xceed.Utils.SystemTypes.ObjectType )
      {
        // Converts to the index type so the key compares equal to the boxed values stored in the
        // index; an object-typed field is looked up unconverted.
        key = Xceed.Utils.XceedConvert.ChangeType( value, m_indexDataType, formatInfo.FormatProvider );
      }
      else
      {
        key = value;
      }

      // Indexing a Hashtable with a missing key yields null, which here means no row holds this
      // value.
      object indexObj = m_indexDictionary[ key ];
      if( indexObj == null )
      {
        return null;
      }

      int index = (int)indexObj;

      Xceed.Utils.Data.DataBindingManager.FieldDescriptor field = m_dataBindingManager.GetField( imageMember );
      if( field == null )
      {
        return null;
      }

      return ImageViewer.GetImageFromObject( field.DataStore.GetData( index ) );
    }

    /// <summary>
    /// Finds the row for a value and expands DisplayFormat against it; a value that matches no row
    /// gives empty text, or NullText for a null-like value.
    /// </summary>
    private string FormatValueToDisplayText( object value, CellTextFormatInfo formatInfo )
    {
      if( m_indexDictionary == null )
      {
        return string.Empty;
      }

      // Get the key from the dictionary.
      object key;
      // The null-like value rules match FormatValueToDisplayImage, so text and image resolve to
      // the same row.
      if( ( value == null ) || ( value == System.DBNull.Value ) ||
        value.Equals( formatInfo.NullValue ) )
      {
        key = ComboBoxViewer.NullKey;
      }
      else if( m_indexDataType != Xceed.Utils.SystemTypes.ObjectType )
      {
        key = Xceed.Utils.XceedConvert.ChangeType( value, m_indexDataType, formatInfo.FormatProvider );
      }
      else
      {
        key = value;
      }

      object indexObj = m_indexDictionary[ key ];
      if( indexObj == null )
      {
        // A null-like value with no null row in the list shows the format info's NullText instead
        // of empty text.
        if( key == ComboBoxViewer.NullKey )
        {
          return formatInfo.NullText;
        }
        return string.Empty;
      }

      int index = (int)indexObj;
      string format = this.DisplayFormat;

      if( format == null )
      {
        format = string.Empty;
      }

      // The initial capacity of four times the format length only presizes the builder; it grows
      // when needed.
      StringBuilder builder = new StringBuilder( format.Length * 4 );
      int posPercent = 0;
      // Scans token by token. With format "100%% %Name%" and Name "Red", it appends "100", then a
      // single '%' for the empty token, then " ", then "Red", giving "100% Red".
      int posPercentCurr = format.IndexOf( '%' );
      while( posPercentCurr != -1 )
      {
        // Copies the literal text before the opening percent sign.
        builder.Append( format.Substring( posPercent, posPercentCurr - posPercent ) );

        posPercent = posPercentCurr + 1;
        posPercentCurr = format.IndexOf( '%', posPercent );

        // An opening percent sign with no closing one cannot form a token; the setter's even-count
        // check rejects most such formats before they are stored.
        if( posPercentCurr == -1 )
        {
          throw new System.Data.InvalidExpressionException( "The value of the DisplayFormat property is invalid : " + this.DisplayFormat + "." );
        }

        // Two adjacent percent signs form an empty token, which stands for one literal percent
        // sign.
        if( posPercentCurr == posPercent )
        {
          builder.Append( '%' );
        }
        else
        {
          // The text between the two signs is a field name; for "%Id%: %Name%" on a row with Id 3
          // and Name "Red" the result is "3: Red".
          String variableName = format.Substring( posPercent, posPercentCurr - posPercent );
          string variableText = this.GetVariableText( variableName, index );

          // An unknown field name is kept in the output as written, percent signs included, so
          // "%Foo%" stays "%Foo%".
          if( variableText == null )
          {
            // Variable not found; append the expression as is.
            builder.Append( '%' );
            builder.Append( variableName );
            builder.Append( '%' );
          }
          else
          {
            builder.Append( variableText );
          }
        }

        // Moves past the closing sign; the next search starts after it, so a closing sign is never
        // reused as an opening one.
        posPercent = posPercentCurr + 1;
        posPercentCurr = format.IndexOf( '%', posPercent );
      }

      // Appends whatever follows the last token, or the whole format when it has no percent sign.
      builder.Append( format.Substring( posPercent ) );

      return builder.ToString();
    }

    /// <summary>
    /// Returns the text of one field at one row, or null when the field is not bound, so the caller
    /// can keep the token unexpanded.
    /// </summary>
    private string GetVariableText( string variableName, int index )
    {
      Xceed.Utils.Data.DataBindingManager.FieldDescriptor field =
        m_dataBindingManager.GetField( variableName );

      if( field == null )
      {
        return null;
      }

      // We found the variable's name in the fields; we can safely return a string.
      System.Diagnostics.Debug.Assert( ( field.DataStore != null ), "Invalid field name." );
      object val = field.DataStore.GetData( index );

      // A null stored value prints as "(null)"; a DBNull value prints its ToString, which is an
      // empty string.
      if( val == null )
      {
        return "(null)";
      }

      return val.ToString();
    }

    //
    // Fields
    //
    private System.Collections.Hashtable m_indexDictionary;
    /// <summary>
    /// m_indexDictionary maps each ValueMember value to the first row holding it, with nulls under
    /// NullKey; it is null when no ValueMember field is bound. This field is the type that lookup
    /// keys are converted to, with Nullable unwrapped.
    /// </summary>
    private System.Type m_indexDataType;
    /// <summary>
    /// Cache from value (or NullKey) to formatted text; set to null whenever data, ValueMember or
    /// DisplayFormat changes and recreated on the next lookup.
    /// </summary>
    private System.Collections.Hashtable m_displayTextDictionary;
    /// <summary>
    /// Cache from value (or NullKey) to image, null entries included; set to null when data,
    /// ValueMember or ImageMember changes.
    /// </summary>
    private System.Collections.Hashtable m_displayImageDictionary;
    /// <summary>
    /// Owns the viewer's private copy of the bound list; it is created in Initialize and disposed
    /// and nulled in Dispose.
    /// </summary>
    private DataBindingManager m_dataBindingManager;

    // Internal members
    private static readonly object NullKey = new object();

    /// <summary>
    /// Unique objects used as keys into the Events handler list; identity, not value, tells them
    /// apart.
    /// </summary>
    private static readonly object DataSourceChangedEventKey = new object();
    private static readonly object DataMemberChangedEventKey = new object();

    /// <summary>
    /// Keys into the sparse property store; a value is stored only when set locally, so a missing
    /// entry means the default applies.
    /// </summary>
    private static readonly object ValueMemberPropertyKey = new object();
    private static readonly object ValueMemberChangedEventKey = new object();

    private static readonly object DisplayFormatPropertyKey = new object();
    private static readonly object DisplayFormatChangedEventKey = new object();

    private static readonly object ImageMemberPropertyKey = new object();
    private static readonly object ImageMemberChangedEventKey = new object();
  }
}
