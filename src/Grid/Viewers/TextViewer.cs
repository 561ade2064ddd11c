/*
 * Shows a cell's value as text and drives a text box control for editing. GetTextCore formats the
 * value and substitutes NullText for null-like values; otherwise it replaces every character with
 * PasswordChar when one is set and then runs the result through the viewer's own TextMasking
 * instance. Mask is kept in that instance, while PasswordChar is kept in the base property store
 * and is absent until set. Each raises its own Changed event through the base event list only when
 * its value actually changes. Reset and ShouldSerialize pairs let the designer restore defaults
 * and skip writing unchanged values.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Xceed.Editors;
using Xceed.UI;
using Xceed.Utils.Strings;
using Xceed.Grid.Editors;

namespace Xceed.Grid.Viewers
{
  public class TextViewer : CellViewerManager
  {
    internal static readonly Type TextViewerType = typeof( TextViewer );

    #region Private fields

    /// <summary>
    /// These objects serve only as identity keys into the base property store and event list.
    /// </summary>
    private static readonly object MaskPropertyKey = new object();
    private static readonly object MaskChangedEventKey = new object();
    private static readonly object PasswordCharPropertyKey = new object();
    private static readonly object PasswordCharChangedEventKey = new object();

    /// <summary>
    /// Per-instance mask state; the Mask property reads and writes it directly rather than going
    /// through the property store.
    /// </summary>
    private TextMasking m_mask = new TextMasking( int.MaxValue );

    #endregion Private fields

    #region Constructors

    /// <summary>
    /// The mask starts at DefaultMask with a space as prompt character. DefaultMask is virtual, so
    /// a subclass override runs here before the subclass constructor body.
    /// </summary>
    public TextViewer()
    {
      m_mask.Mask = this.DefaultMask;
      m_mask.PromptChar = ' ';
    }

    /// <summary>
    /// Same setup as the parameterless constructor, but wraps an existing WinTextBox and passes the
    /// empty string unchanged to the base constructor.
    /// </summary>
    public TextViewer( Xceed.Editors.WinTextBox control )
      : base( control, string.Empty )
    {
      m_mask.Mask = this.DefaultMask;
      m_mask.PromptChar = ' ';
    }

    /// <summary>
    /// Goes through the Mask setter after the default setup, so a null mask, or one equal to
    /// DefaultMask, leaves the default in place and raises no event.
    /// </summary>
    public TextViewer( string mask )
      : this()
    {
      this.Mask = mask;
    }

    #endregion Constructors

    #region Mask Property

    [AmbientValue( null )]
    [Localizable( true )]
    [Category( "Appearance" )]
    [Description( "The mask used to display the content of a cell." )]
    public string Mask
    {
      get
      {
        return m_mask.Mask;
      }
      set
      {
        // Use AmbientValue since we can't have within TextBox.DefaultProperties call otherwise
        if( value == null || value == this.DefaultMask )
        {
          this.ResetMask();
          return;
        }

        // An unchanged mask returns before OnMaskChanged, so handlers only see real changes.
        if( value == m_mask.Mask )
        {
          return;
        }

        m_mask.Mask = value;
        this.OnMaskChanged( EventArgs.Empty );
      }
    }

    protected virtual string DefaultMask
    {
      get
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Raises MaskChanged only if the mask actually differed from the default; the setter relies on
    /// this for null and default values.
    /// </summary>
    public void ResetMask()
    {
      string defaultMask = this.DefaultMask;

      if( m_mask.Mask != defaultMask )
      {
        m_mask.Mask = defaultMask;
        this.OnMaskChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// Designer hook found by name: the mask is written to generated code only when it differs from
    /// the default.
    /// </summary>
    private bool ShouldSerializeMask()
    {
      return ( m_mask.Mask != this.DefaultMask );
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the Mask property is changed." )]
    public event EventHandler MaskChanged
    {
      add
      {
        // Handlers are stored under MaskChangedEventKey and called by OnMaskChanged through
        // RaiseEvent.
        Events.AddHandler( MaskChangedEventKey, value );
      }
      remove
      {
        Events.RemoveHandler( MaskChangedEventKey, value );
      }
    }

    /// <summary>
    /// An override must call the base for MaskChanged handlers to run.
    /// </summary>
    protected virtual void OnMaskChanged( EventArgs e )
    {
      this.RaiseEvent( MaskChangedEventKey, e );
    }

    #endregion Mask Property

    #region PasswordChar Property

    [Localizable( true )]
    [Category( "Appearance" )]
    [Description( "The character used to mask characters of a password." )]
    public char PasswordChar
    {
      get
      {
        // An unset value comes back as null and falls back to DefaultPasswordChar. The zero
        // character there is what GetTextCore treats as no password.
        object passwordChar = this.GetPropertyValue( PasswordCharPropertyKey );

        if( passwordChar != null )
        {
          return ( char )passwordChar;
        }

        return this.DefaultPasswordChar;
      }
      set
      {
        // The stored value is boxed, and char.Equals(object) is false when nothing is stored. So
        // setting the default value on an unset property still stores it, raises
        // PasswordCharChanged and makes ShouldSerializePasswordChar return true.
        if( value.Equals( this.GetPropertyValue( PasswordCharPropertyKey ) ) )
        {
          return ;
        }

        this.Properties[PasswordCharPropertyKey] = value;
        this.OnPasswordCharChanged( EventArgs.Empty );
      }
    }    
    
    protected virtual char DefaultPasswordChar
    {
      get
      {
        return '\0';
      }
    }

    /// <summary>
    /// Only a defined value is removed and announced; calling this while unset does nothing.
    /// </summary>
    public void ResetPasswordChar()
    {
      if( this.IsPropertyDefined( PasswordCharPropertyKey ) )
      {
        this.RemovePropertyValue( PasswordCharPropertyKey );
        this.OnPasswordCharChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// A value is serialized whenever one was set, even if it equals the default.
    /// </summary>
    private bool ShouldSerializePasswordChar()
    {
      return ( this.IsPropertyDefined( PasswordCharPropertyKey ) );
    }

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the PasswordChar property is changed." )]
    public event EventHandler PasswordCharChanged
    {
      add
      {
        Events.AddHandler( PasswordCharChangedEventKey, value );
      }
      remove
      {
        Events.RemoveHandler( PasswordCharChangedEventKey, value );
      }
    }

    protected virtual void OnPasswordCharChanged( EventArgs e )
    {
      this.RaiseEvent( PasswordCharChangedEventKey, e );
    }

    #endregion PasswordChar Property

    [Browsable( false )]
    public WinTextBox Control
    {
      get
      {
        // Uses as, so this is null when the base control is not a WinTextBox.
        return ( base.Control as WinTextBox );
      }
    }

    /// <summary>
    /// Forwards to the base; redeclared with Browsable(false) and hidden serialization, like the
    /// other image properties and events below.
    /// </summary>
    [Localizable( true )]
    [Category( "Appearance" )]
    [Description( "The alignment of the image in the ImageArea." )]
    [
    Browsable( false ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
    ]
    public new ViewerImageAlignment ImageAlignment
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

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the ImageAlignment property is changed." )]
    [Browsable( false )]
    public new event EventHandler ImageAlignmentChanged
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

    [Category( "Appearance" )]
    [Description( "The area where the viewer's image is displayed." )]
    [
    Browsable( false ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
    ]
    public new ImageArea ImageArea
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

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the ImageArea property is changed." )]
    [Browsable( false )]
    public new event EventHandler ImageAreaChanged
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

    [Category( "Appearance" )]
    [Description( "The padding surrounding the viewer's image." )]
    [
    Browsable( false ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
    ]
    public new Xceed.UI.Margins ImagePadding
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

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the ImagePadding property is changed." )]
    [Browsable( false )]
    public new event EventHandler ImagePaddingChanged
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

    [Category( "Appearance" )]
    [Description( "The size of the viewer's image." )]
    [
    Browsable( false ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
    ]
    public new Size ImageSize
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

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the ImageSize property is changed." )]
    [Browsable( false )]
    public new event EventHandler ImageSizeChanged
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

    [Localizable( true )]
    [Category( "Appearance" )]
    [Description( "Indicates the style with which the image is displayed." )]
    [
    Browsable( false ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
    ]
    public new ImageStyle ImageStyle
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

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the ImageStyle property is changed." )]
    [Browsable( false )]
    public new event EventHandler ImageStyleChanged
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

    [Category( "Appearance" )]
    [Description( "Indicates if the image should preserve its aspect ratio." )]
    [
    Browsable( false ),
    DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
    ]
    public new bool PreserveImageAspectRatio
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

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the PreserveImageAspectRatio property is changed." )]
    [Browsable( false )]
    public new event EventHandler PreserveImageAspectRatioChanged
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
    /// Steps run in order: format, null check, password, mask. For example, the value "secret" with
    /// PasswordChar '*' becomes "******" before masking, so only the length of the formatted text
    /// shows through. An empty string is not treated as null here and gets the password and mask
    /// handling like any other text.
    /// </summary>
    protected override string GetTextCore( object value, CellTextFormatInfo formatInfo, GridElement gridElement )
    {
      string strValue = VisualGridElement.FormatValue( value, formatInfo );

      // The null test comes first, so value.Equals is never reached with a null value.
      if( ( value == null ) || ( value == DBNull.Value ) || value.Equals( formatInfo.NullValue ) )
      {
        return formatInfo.NullText;
      }
      else
      {
        if( this.PasswordChar != '\0' )
        {
          strValue = new string( this.PasswordChar, strValue.Length );
        }

        // Masking runs after password replacement, so the mask receives the password characters
        // rather than the value.
        return m_mask.Format( strValue );
      }
    }

    /// <summary>
    /// The control gets only the formatted value. Password display is applied through TextBoxArea
    /// in SetControlAppearanceCore, and the mask is not applied here.
    /// </summary>
    protected override void SetControlValueCore( Cell cell )
    {
      this.Control.Text = VisualGridElement.FormatValue( cell.Value, CellTextFormatInfo.CreateFromCell( cell ) );
    }

    protected override void SetControlAppearanceCore( Cell cell )
    {
      // Common editor appearance is applied first, so the password character and padding below are
      // set after it.
      TextEditor.CommonSetControlAppearance( this.Control, cell );

      WinTextBox winTextBox = this.Control;

      winTextBox.TextBoxArea.PasswordChar = this.PasswordChar;

      // Without a border, the text gets padding of 2, 2, 0, 0.
      if( winTextBox.BorderStyle == EnhancedBorderStyle.None )
      {
        winTextBox.TextPadding = new Xceed.Editors.Margins( 2, 2, 0, 0 );
      }
    }

    /// <summary>
    /// Borderless boxes shrink by one pixel on each side, so bounds (0, 0, 100, 20) become (1, 1,
    /// 98, 18). Boxes with a border keep the bounds as given.
    /// </summary>
    protected override void CalculateControlBoundsCore( Cell cell, ref Rectangle bounds )
    {
      WinTextBox winTextBox = this.Control;

      if( winTextBox.BorderStyle == EnhancedBorderStyle.None )
        bounds.Inflate( -1, -1 );
    }
  }
}
