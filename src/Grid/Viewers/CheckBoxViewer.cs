/*
 * Shows a cell's value as a check box image and drives a check box control for the same cell.
 * GetCheckState maps the raw value to Checked, Unchecked or Indeterminate. GetImageCore paints a
 * 13 by 13 bitmap for that state with the current theme and keeps it in a static table shared by
 * every CheckBoxViewer, so later cells with an equal theme and state get the same bitmap object.
 * SetControlValueCore uses the same mapping, so the control and the painted image agree. The image
 * properties are redeclared only to hide them from the designer and from serialization, and still
 * forward to the base.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Xceed.Editors;
using Xceed.UI;
using Xceed.Grid.Editors;

namespace Xceed.Grid.Viewers
{
  public class CheckBoxViewer : CellViewerManager
  {
    internal static readonly Type CheckBoxViewerType = typeof( CheckBoxViewer );

    /// <summary>
    /// Matches the 13 by 13 bitmap that GetImageCore paints.
    /// </summary>
    private static readonly Size StaticDefaultImageSize = new Size( 13, 13 );

    /// <summary>
    /// Static, so one table is shared by all instances for the life of the process. Entries are
    /// never removed, so it grows by one bitmap per distinct theme and state pair; the 6 is only
    /// the initial capacity.
    /// </summary>
    private static Hashtable m_cachedCheckBox = new Hashtable( 6 );

    public CheckBoxViewer()
    {
    }

    /// <summary>
    /// Wraps an existing WinCheckBox, passing the empty string unchanged to the base constructor.
    /// </summary>
    public CheckBoxViewer( Xceed.Editors.WinCheckBox control )
      : base( control, string.Empty )
    {
    }

    [Browsable( false )]
    public WinCheckBox Control
    {
      get
      {
        // Uses as, so this is null when the base control is not a WinCheckBox.
        return ( base.Control as WinCheckBox );
      }
    }

    /// <summary>
    /// Reads and writes the base value unchanged. Browsable(false) and hidden serialization keep it
    /// out of the property grid and generated code, and the other image properties and Changed
    /// events below follow the same pattern.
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

    /// <summary>
    /// By default the image fills the whole content area.
    /// </summary>
    protected override ImageArea DefaultImageArea
    {
      get
      {
        return ImageArea.AllContent;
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

    protected override Size DefaultImageSize
    {
      get
      {
        return StaticDefaultImageSize;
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
    /// Empty colors fall back to the system window colors and a null theme falls back to the
    /// classic theme. The bitmap for the theme and state is then looked up before a new one is
    /// painted. The returned Bitmap is the cached instance itself, so callers share it with every
    /// other cell that has the same key.
    /// </summary>
    protected override Image GetImageCore( object value, CellImageFormatInfo formatInfo, GridElement gridElement )
    {
      Theme currentTheme = formatInfo.Theme;
      Color backColor = formatInfo.BackColor;
      Color foreColor = formatInfo.ForeColor;

      if( backColor == Color.Empty )
        backColor = SystemColors.Window;

      if( foreColor == Color.Empty )
        foreColor = SystemColors.WindowText;

      if( currentTheme == null )
        currentTheme = ThemeCache.WindowsClassic;

      // The key is built from the resolved theme, so a null theme shares entries with the classic
      // theme.
      CachedCheckBoxKey cachedCheckBoxKey
        = new CachedCheckBoxKey( currentTheme, this.GetCheckState( value, formatInfo, gridElement ) );

      Bitmap viewerImage = m_cachedCheckBox[cachedCheckBoxKey] as Bitmap;
      if( viewerImage != null )
        return viewerImage;

      CheckBoxUIState checkBoxUIState;

      // Indeterminate maps to the Mixed UI state; Unchecked falls to the default branch.
      switch( cachedCheckBoxKey.CheckState )
      {
        case CheckState.Checked:
          checkBoxUIState = new CheckBoxUIState( CheckBoxUIState.Checked );
          break;
        case CheckState.Indeterminate:
          checkBoxUIState = new CheckBoxUIState( CheckBoxUIState.Mixed );
          break;
        default:
          checkBoxUIState = new CheckBoxUIState( 0 );
          break;
      }

      viewerImage = new Bitmap( 13, 13 );
      // Runs before anything is painted, so it applies to the blank bitmap.
      viewerImage.MakeTransparent( Color.Black );

      // The Graphics is disposed in finally even if PaintCheckBox throws, and in that case the
      // bitmap is never stored in the cache.
      Graphics viewerGraphics = Graphics.FromImage( viewerImage );

      try
      {
        // Draws the state into the full 13 by 13 rectangle with the resolved colors.
        currentTheme.PaintCheckBox( viewerGraphics, new Rectangle( 0, 0, 13, 13 ), checkBoxUIState, foreColor, backColor, 1d );
      }
      finally
      {
        if( viewerGraphics != null )
          viewerGraphics.Dispose();
      }

      // Stored after painting, so the next call with an equal key returns at the lookup above.
      m_cachedCheckBox[ cachedCheckBoxKey ] = viewerImage;

      return viewerImage;
    }

    /// <summary>
    /// Gives the editing control the same state that the image shows, using format info built from
    /// the cell.
    /// </summary>
    protected override void SetControlValueCore( Cell cell )
    {
      this.Control.CheckState = this.GetCheckState( cell.Value, CellTextFormatInfo.CreateFromCell( cell ), cell );
    }

    /// <summary>
    /// Null, DBNull, an empty string or a value equal to formatInfo.NullValue gives Indeterminate.
    /// Anything else goes through Convert.ToBoolean with the format provider: true or 1 gives
    /// Checked, false or 0 gives Unchecked, and a string that is not a boolean literal makes
    /// Convert throw FormatException.
    /// </summary>
    protected virtual CheckState GetCheckState( object value, CellTextFormatInfo formatInfo, GridElement gridElement )
    {
      // The null test comes first, so value.Equals is never reached with a null value.
      if( ( value == null ) || ( value == DBNull.Value ) || string.Empty.Equals( value ) || value.Equals( formatInfo.NullValue ) )
      {
        return CheckState.Indeterminate;
      }
      else
      {
        if( Convert.ToBoolean( value, formatInfo.FormatProvider ) )
          return CheckState.Checked;
        else
          return CheckState.Unchecked;
      }
    }

    /// <summary>
    /// Appearance setup is shared with the check box editor.
    /// </summary>
    protected override void SetControlAppearanceCore( Cell cell )
    {
      CheckBoxEditor.CommonSetControlAppearance( this.Control, cell );
    }



    /// <summary>
    /// Hashtable key pairing a theme with a check state. Equals and GetHashCode must agree so that
    /// equal pairs find the same bitmap.
    /// </summary>
    private struct CachedCheckBoxKey
    {
      public Theme Theme;
      public CheckState CheckState;

      public CachedCheckBoxKey( Theme theme, CheckState checkState )
      {
        this.Theme = theme;
        this.CheckState = checkState;
      }

      public override int GetHashCode()
      {
        // Shift binds tighter than ^, so the state moves into the upper bits first. Checked (1)
        // becomes 65536 and is XORed with the theme's hash, while Unchecked (0) leaves the theme
        // hash unchanged.
        return this.Theme.GetHashCode() ^ ( int )this.CheckState << 16;
      }

      public override bool Equals( object obj )
      {
        if( !( obj is CachedCheckBoxKey ) )
          return false;

        CachedCheckBoxKey other = ( CachedCheckBoxKey )obj;

        // Both fields must match; a different theme or a different state means a separate cached
        // bitmap.
        if( this.Theme != other.Theme )
          return false;
        if( this.CheckState != other.CheckState )
          return false;

        return true;
      }
    }
  }
}
