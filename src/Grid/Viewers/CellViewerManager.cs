using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xceed.UI;

namespace Xceed.Grid.Viewers
{
  /// <summary>
  /// Paints the cells of a column. A viewer turns a cell value into text and an image through its
  /// Get...Core methods; a viewer built on a control instead shows the cell through that control.
  /// Its settings are stored only while set, and an unset setting reads as null from the store.
  /// </summary>
  public abstract class CellViewerManager : Component
  {
    #region Private fields

    /// <summary>
    /// Each key is compared by identity and used either in the property store or in the Events
    /// list.
    /// </summary>
    private static readonly object ImageAlignmentPropertyKey = new object();
    private static readonly object ImageAlignmentChangedEventKey = new object();
    private static readonly object ImageAreaPropertyKey = new object();
    private static readonly object ImageAreaChangedEventKey = new object();
    private static readonly object ImagePaddingPropertyKey = new object();
    private static readonly object ImagePaddingChangedEventKey = new object();
    private static readonly object ImageSizePropertyKey = new object();
    private static readonly object ImageSizeChangedEventKey = new object();
    private static readonly object ImageStylePropertyKey = new object();
    private static readonly object ImageStyleChangedEventKey = new object();
    private static readonly object PreserveImageAspectRatioPropertyKey = new object();
    private static readonly object PreserveImageAspectRatioChangedEventKey = new object();

    private Control m_control;
    private string m_propertyName;
    /// <summary>
    /// Holds only settings that were set. A missing key reads as null, which the getters take as
    /// "use the default".
    /// </summary>
    private HybridDictionary m_properties = new HybridDictionary();

    #endregion Private fields

    #region Constructors

    protected CellViewerManager()
      : this( null, string.Empty )
    {
    }

    /// <summary>
    /// The named property of the control receives the cell value, unless a viewer sets the control
    /// value itself.
    /// </summary>
    protected CellViewerManager( Control control, string propertyName )
    {
      m_control = control;
      // A null name is treated like an empty one, so SetControlValueCore then sets nothing.
      m_propertyName = ( propertyName == null ) ? string.Empty : propertyName;
    }

    #endregion Constructors

    #region Property store

    [Browsable( false )]
    public Control Control
    {
      get
      {
        return m_control;
      }
    }

    protected HybridDictionary Properties
    {
      get
      {
        return m_properties;
      }
    }

    protected object GetPropertyValue( object key )
    {
      return m_properties[ key ];
    }

    protected bool IsPropertyDefined( object key )
    {
      return m_properties.Contains( key );
    }

    protected void RemovePropertyValue( object key )
    {
      m_properties.Remove( key );
    }

    protected void RaiseEvent( object key, EventArgs e )
    {
      // The Events list holds combined delegates. With no handler added, this is null and nothing
      // is raised.
      EventHandler handler = this.Events[ key ] as EventHandler;

      if( handler != null )
        handler( this, e );
    }

    private void SetImageSetting( object key, object value, object eventKey )
    {
      // The value arrives boxed and is compared with the stored value. When nothing is stored yet,
      // the comparison is against null, so a first set always stores the value and raises the
      // event, even if it equals the default. Setting the value already stored does nothing.
      if( value.Equals( m_properties[ key ] ) )
        return;

      m_properties[ key ] = value;
      this.RaiseEvent( eventKey, EventArgs.Empty );
    }

    private void ResetImageSetting( object key, object eventKey )
    {
      // Raises only when something was stored, so resetting an unset setting is silent.
      if( m_properties.Contains( key ) )
      {
        m_properties.Remove( key );
        this.RaiseEvent( eventKey, EventArgs.Empty );
      }
    }

    #endregion Property store

    #region Image settings

    public ViewerImageAlignment ImageAlignment
    {
      get
      {
        object value = this.GetPropertyValue( ImageAlignmentPropertyKey );
        return ( value != null ) ? ( ViewerImageAlignment )value : this.DefaultImageAlignment;
      }
      set
      {
        this.SetImageSetting( ImageAlignmentPropertyKey, value, ImageAlignmentChangedEventKey );
      }
    }

    protected virtual ViewerImageAlignment DefaultImageAlignment
    {
      get
      {
        return ViewerImageAlignment.Center;
      }
    }

    public void ResetImageAlignment()
    {
      this.ResetImageSetting( ImageAlignmentPropertyKey, ImageAlignmentChangedEventKey );
    }

    public event EventHandler ImageAlignmentChanged
    {
      add
      {
        this.Events.AddHandler( ImageAlignmentChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ImageAlignmentChangedEventKey, value );
      }
    }

    public ImageArea ImageArea
    {
      get
      {
        object value = this.GetPropertyValue( ImageAreaPropertyKey );
        return ( value != null ) ? ( ImageArea )value : this.DefaultImageArea;
      }
      set
      {
        this.SetImageSetting( ImageAreaPropertyKey, value, ImageAreaChangedEventKey );
      }
    }

    protected virtual ImageArea DefaultImageArea
    {
      get
      {
        return ImageArea.LeftOfText;
      }
    }

    public void ResetImageArea()
    {
      this.ResetImageSetting( ImageAreaPropertyKey, ImageAreaChangedEventKey );
    }

    public event EventHandler ImageAreaChanged
    {
      add
      {
        this.Events.AddHandler( ImageAreaChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ImageAreaChangedEventKey, value );
      }
    }

    public Margins ImagePadding
    {
      get
      {
        object value = this.GetPropertyValue( ImagePaddingPropertyKey );
        return ( value != null ) ? ( Margins )value : this.DefaultImagePadding;
      }
      set
      {
        this.SetImageSetting( ImagePaddingPropertyKey, value, ImagePaddingChangedEventKey );
      }
    }

    protected virtual Margins DefaultImagePadding
    {
      get
      {
        return new Margins( 1, 1, 1, 1 );
      }
    }

    public void ResetImagePadding()
    {
      this.ResetImageSetting( ImagePaddingPropertyKey, ImagePaddingChangedEventKey );
    }

    public event EventHandler ImagePaddingChanged
    {
      add
      {
        this.Events.AddHandler( ImagePaddingChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ImagePaddingChangedEventKey, value );
      }
    }

    /// <summary>
    /// Empty draws images at their own size.
    /// </summary>
    public Size ImageSize
    {
      get
      {
        object value = this.GetPropertyValue( ImageSizePropertyKey );
        return ( value != null ) ? ( Size )value : this.DefaultImageSize;
      }
      set
      {
        this.SetImageSetting( ImageSizePropertyKey, value, ImageSizeChangedEventKey );
      }
    }

    protected virtual Size DefaultImageSize
    {
      get
      {
        return Size.Empty;
      }
    }

    public void ResetImageSize()
    {
      this.ResetImageSetting( ImageSizePropertyKey, ImageSizeChangedEventKey );
    }

    public event EventHandler ImageSizeChanged
    {
      add
      {
        this.Events.AddHandler( ImageSizeChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ImageSizeChangedEventKey, value );
      }
    }

    public ImageStyle ImageStyle
    {
      get
      {
        object value = this.GetPropertyValue( ImageStylePropertyKey );
        return ( value != null ) ? ( ImageStyle )value : this.DefaultImageStyle;
      }
      set
      {
        this.SetImageSetting( ImageStylePropertyKey, value, ImageStyleChangedEventKey );
      }
    }

    protected virtual ImageStyle DefaultImageStyle
    {
      get
      {
        return ImageStyle.Align;
      }
    }

    public void ResetImageStyle()
    {
      this.ResetImageSetting( ImageStylePropertyKey, ImageStyleChangedEventKey );
    }

    public event EventHandler ImageStyleChanged
    {
      add
      {
        this.Events.AddHandler( ImageStyleChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ImageStyleChangedEventKey, value );
      }
    }

    public bool PreserveImageAspectRatio
    {
      get
      {
        object value = this.GetPropertyValue( PreserveImageAspectRatioPropertyKey );
        return ( value != null ) ? ( bool )value : this.DefaultPreserveImageAspectRatio;
      }
      set
      {
        this.SetImageSetting( PreserveImageAspectRatioPropertyKey, value, PreserveImageAspectRatioChangedEventKey );
      }
    }

    protected virtual bool DefaultPreserveImageAspectRatio
    {
      get
      {
        return true;
      }
    }

    public void ResetPreserveImageAspectRatio()
    {
      this.ResetImageSetting( PreserveImageAspectRatioPropertyKey, PreserveImageAspectRatioChangedEventKey );
    }

    public event EventHandler PreserveImageAspectRatioChanged
    {
      add
      {
        this.Events.AddHandler( PreserveImageAspectRatioChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( PreserveImageAspectRatioChangedEventKey, value );
      }
    }

    #endregion Image settings

    #region Text, image and control

    public string GetText( object value, CellTextFormatInfo formatInfo, GridElement gridElement )
    {
      return this.GetTextCore( value, formatInfo, gridElement );
    }

    public Image GetImage( object value, CellImageFormatInfo formatInfo, GridElement gridElement )
    {
      return this.GetImageCore( value, formatInfo, gridElement );
    }

    public void SetControlValue( Cell cell )
    {
      this.SetControlValueCore( cell );
    }

    public void SetControlAppearance( Cell cell )
    {
      this.SetControlAppearanceCore( cell );
    }

    public void CalculateControlBounds( Cell cell, ref Rectangle bounds )
    {
      this.CalculateControlBoundsCore( cell, ref bounds );
    }

    protected virtual string GetTextCore( object value, CellTextFormatInfo formatInfo, GridElement gridElement )
    {
      return VisualGridElement.FormatValue( value, formatInfo );
    }

    /// <summary>
    /// No image by default.
    /// </summary>
    protected virtual Image GetImageCore( object value, CellImageFormatInfo formatInfo, GridElement gridElement )
    {
      return null;
    }

    protected virtual void SetControlValueCore( Cell cell )
    {
      // With no property name, the control keeps whatever value it last had. Since one control
      // paints every cell, an override must set the value itself.
      if( m_propertyName.Length > 0 )
        TypeDescriptor.GetProperties( m_control )[ m_propertyName ].SetValue( m_control, cell.Value );
    }

    protected virtual void SetControlAppearanceCore( Cell cell )
    {
    }

    protected virtual void CalculateControlBoundsCore( Cell cell, ref Rectangle bounds )
    {
    }

    #endregion Text, image and control

    #region Painting

    /// <summary>
    /// Paints the cell's content in the display rectangle. With a control, the control is given the
    /// cell's value, look, the colors of the display style (a selected row's) and bounds, and drawn
    /// there; otherwise the image goes in its area and the text in the rest.
    /// </summary>
    public virtual void Paint( CellViewerPaintEventArgs e )
    {
      Cell cell = e.Cell;
      StatelessVisualGridElementStyle style = e.DisplayVisualStyle;
      Rectangle content = e.DisplayRectangle;

      // A control replaces all image and text painting, so the image settings have no effect here.
      if( m_control != null )
      {
        this.PaintControl( e );
        return;
      }

      Image image = null;

      // With ImageStyle None, GetImage is not called at all.
      if( this.ImageStyle != ImageStyle.None )
      {
        image = this.GetImage( cell.Value, new CellImageFormatInfo( cell.NullValue, cell.NullText, cell.FormatProvider,
          cell.FormatSpecifier, cell.Theme, style.BackColor, style.ForeColor ), cell );
      }

      Rectangle textBounds = content;

      if( image != null )
      {
        Margins padding = this.ImagePadding;
        // An empty ImageSize means the image's own size.
        Size size = this.ImageSize.IsEmpty ? image.Size : this.ImageSize;
        Rectangle area = content;

        if( this.ImageArea == ImageArea.AllContent )
        {
          // The image takes the whole content and no text is drawn, because the width check below
          // fails.
          textBounds = Rectangle.Empty;
        }
        else
        {
          // The width is capped at the content width, so the text width never goes negative.
          // Example: content 100 wide, image 16, padding 1 and 1: the area is 18 wide and the text
          // gets 82. For LeftOfText the text starts at X+18; otherwise the image starts at X+82.
          area.Width = Math.Min( content.Width, size.Width + padding.Left + padding.Right );
          textBounds.Width -= area.Width;

          if( this.ImageArea == ImageArea.LeftOfText )
            textBounds.X += area.Width;
          else
            area.X = textBounds.Right;
        }

        // Padding is taken off inside the area. On a narrow cell this can leave a non-positive
        // size, which PaintImage skips.
        area = new Rectangle( area.X + padding.Left, area.Y + padding.Top,
          area.Width - padding.Left - padding.Right, area.Height - padding.Top - padding.Bottom );

        this.PaintImage( e.Graphics, image, area, size );
      }

      // There is no text when the image took all the content or the cell has no room.
      if( ( textBounds.Width > 0 ) && ( textBounds.Height > 0 ) )
      {
        string text = this.GetText( cell.Value, CellTextFormatInfo.CreateFromCell( cell ), cell );

        // The text uses the display style's font and color, so a selected row's look applies. It
        // is kept to one line and cut with an ellipsis.
        TextRenderer.DrawText( e.Graphics, text, style.Font, textBounds, style.ForeColor,
          TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine );
      }
    }

    /// <summary>
    /// The width that shows the cell's text and image whole.
    /// </summary>
    internal int GetFittedWidth( Cell cell )
    {
      // A fixed 8 is added once. Example: a 16-wide image with padding 1 and 1 plus text measuring
      // 40 gives 8 + 18 + 40 = 66.
      int width = 8;
      // This uses the cell's own colors, not a display style's as in Paint.
      Image image = this.GetImage( cell.Value, new CellImageFormatInfo( cell.NullValue, cell.NullText, cell.FormatProvider,
        cell.FormatSpecifier, cell.Theme, cell.BackColor, cell.ForeColor ), cell );

      if( image != null )
      {
        Margins padding = this.ImagePadding;
        // Only the width of ImageSize counts here.
        width += ( this.ImageSize.IsEmpty ? image.Width : this.ImageSize.Width ) + padding.Left + padding.Right;

        // With AllContent the text is never drawn, so only the image counts.
        if( this.ImageArea == ImageArea.AllContent )
          return width;
      }

      string text = this.GetText( cell.Value, CellTextFormatInfo.CreateFromCell( cell ), cell );

      // These are the same single-line, no-prefix rules as in Paint, so an ampersand is measured
      // as the character it is drawn as.
      return width + TextRenderer.MeasureText( text, cell.Font, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine ).Width;
    }

    private void PaintControl( CellViewerPaintEventArgs e )
    {
      Rectangle bounds = e.DisplayRectangle;

      // The order matters. The display style's colors are set after SetControlAppearance and
      // override any colors it chose, and the bounds are computed last, so they may shrink or move
      // the drawing.
      this.SetControlValue( e.Cell );
      this.SetControlAppearance( e.Cell );
      m_control.BackColor = e.DisplayVisualStyle.BackColor;
      m_control.ForeColor = e.DisplayVisualStyle.ForeColor;
      this.CalculateControlBounds( e.Cell, ref bounds );

      // A Bitmap cannot be made with a zero or negative size, so such bounds draw nothing.
      if( ( bounds.Width <= 0 ) || ( bounds.Height <= 0 ) )
        return;

      // The control is sized to the bounds before drawing, so its layout fills the bitmap exactly.
      m_control.Size = bounds.Size;

      using( Bitmap bitmap = new Bitmap( bounds.Width, bounds.Height ) )
      {
        CellViewerManager.DrawControl( m_control, bitmap, Point.Empty );
        e.Graphics.DrawImage( bitmap, bounds.Location );
      }
    }

    /// <summary>
    /// Draws the control, then each child over it at its place, since some platforms' DrawToBitmap
    /// leaves the children out.
    /// </summary>
    private static void DrawControl( Control control, Bitmap bitmap, Point location )
    {
      // The parent is drawn first so its children, drawn after, appear over it. Hidden children
      // are skipped, and nested ones are reached through recursion.
      control.DrawToBitmap( bitmap, new Rectangle( location, control.Size ) );

      foreach( Control child in control.Controls )
      {
        if( child.Visible )
          CellViewerManager.DrawControl( child, bitmap, new Point( location.X + child.Left, location.Y + child.Top ) );
      }
    }

    /// <summary>
    /// Align draws the image at its size (kept within its aspect ratio when asked) at the
    /// alignment; Stretch fills the area, Tile repeats the image over it.
    /// </summary>
    private void PaintImage( Graphics graphics, Image image, Rectangle area, Size size )
    {
      // Padding can leave the area empty or negative.
      if( ( area.Width <= 0 ) || ( area.Height <= 0 ) )
        return;

      if( this.ImageStyle == ImageStyle.Tile )
      {
        // Tile ignores the size, aspect ratio and alignment. The brush is moved so the tiles start
        // at the area's corner rather than at the Graphics origin.
        using( TextureBrush brush = new TextureBrush( image ) )
        {
          brush.TranslateTransform( area.X, area.Y );
          graphics.FillRectangle( brush, area );
        }

        return;
      }

      // With Stretch and a preserved aspect ratio, the image is fitted inside the area instead of
      // filling it.
      if( this.ImageStyle == ImageStyle.Stretch )
        size = area.Size;

      if( this.PreserveImageAspectRatio && ( size != image.Size ) )
      {
        // The smaller ratio wins, so the image fits both ways. Example: a 32x16 image into 16x16
        // gives a scale of 0.5, so it is drawn at 16x8.
        float scale = Math.Min( ( float )size.Width / image.Width, ( float )size.Height / image.Height );
        size = new Size( ( int )( image.Width * scale ), ( int )( image.Height * scale ) );
      }

      // The alignment values run row by row: the remainder by 3 is the column, the quotient the row.
      int alignment = ( int )this.ImageAlignment;
      // The column gives 0, half or all of the free space. Example: an area 20 wide and an image
      // 10 wide in the middle column give an offset of 10 * 1 / 2 = 5.
      int x = area.X + ( area.Width - size.Width ) * ( alignment % 3 ) / 2;
      int y = area.Y + ( area.Height - size.Height ) * ( alignment / 3 ) / 2;

      graphics.DrawImage( image, new Rectangle( x, y, size.Width, size.Height ) );
    }

    #endregion Painting
  }
}
