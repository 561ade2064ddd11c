using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Grid
{
  /// <summary>
  /// A grid element that takes room on screen. Its colors, font and UI-style setting are stored only
  /// while set; unset, they come from its parent element (a cell's row), else from its grid.
  /// </summary>
  public abstract class VisualGridElement : GridElement
  {
    private static readonly object BackColorPropertyKey = new object();
    private static readonly object ForeColorPropertyKey = new object();
    private static readonly object FontPropertyKey = new object();
    private static readonly object OverrideUIStylePropertyKey = new object();

    private Rectangle m_bounds;

    protected VisualGridElement()
    {
    }

    protected VisualGridElement( VisualGridElement template )
      : base( template )
    {
    }

    /// <summary>
    /// Null-like values (null, DBNull or the format's NullValue) give NullText; formattable values
    /// use the format specifier and provider.
    /// </summary>
    public static string FormatValue( object value, CellTextFormatInfo formatInfo )
    {
      if( ( value == null ) || ( value == DBNull.Value ) || value.Equals( formatInfo.NullValue ) )
        return formatInfo.NullText;

      IFormattable formattable = value as IFormattable;

      if( formattable != null )
        return formattable.ToString( formatInfo.FormatSpecifier, formatInfo.FormatProvider );

      return Convert.ToString( value, formatInfo.FormatProvider );
    }

    /// <summary>
    /// The element's place in its grid's client area; empty while it is not displayed.
    /// </summary>
    public Rectangle Bounds
    {
      get
      {
        return m_bounds;
      }
    }

    internal void SetBounds( Rectangle bounds )
    {
      m_bounds = bounds;
    }

    public virtual Borders Borders
    {
      get
      {
        return Borders.Empty;
      }
    }

    public Color BackColor
    {
      get
      {
        object value = this.GetPropertyValue( VisualGridElement.BackColorPropertyKey );

        if( value != GridElementBase.PropertyNotSetObject )
          return ( Color )value;

        if( this.IsBackColorAmbient && ( this.ParentElement != null ) )
          return this.ParentElement.BackColor;

        if( this.IsBackColorAmbient && ( m_gridControl != null ) )
          return m_gridControl.BackColor;

        return this.DefaultBackColor;
      }
      set
      {
        this.SetPropertyValue( VisualGridElement.BackColorPropertyKey, value );
        this.Invalidate();
      }
    }

    protected virtual Color DefaultBackColor
    {
      get
      {
        return SystemColors.Window;
      }
    }

    /// <summary>
    /// True while no back color is set, so the parent's is used.
    /// </summary>
    public virtual bool IsBackColorAmbient
    {
      get
      {
        return !this.IsPropertyDefined( VisualGridElement.BackColorPropertyKey );
      }
    }

    public Color ForeColor
    {
      get
      {
        object value = this.GetPropertyValue( VisualGridElement.ForeColorPropertyKey );

        if( value != GridElementBase.PropertyNotSetObject )
          return ( Color )value;

        if( this.ParentElement != null )
          return this.ParentElement.ForeColor;

        if( m_gridControl != null )
          return m_gridControl.ForeColor;

        return SystemColors.WindowText;
      }
      set
      {
        this.SetPropertyValue( VisualGridElement.ForeColorPropertyKey, value );
        this.Invalidate();
      }
    }

    public Font Font
    {
      get
      {
        object value = this.GetPropertyValue( VisualGridElement.FontPropertyKey );

        if( value != GridElementBase.PropertyNotSetObject )
          return ( Font )value;

        if( this.ParentElement != null )
          return this.ParentElement.Font;

        if( m_gridControl != null )
          return m_gridControl.Font;

        return Control.DefaultFont;
      }
      set
      {
        this.SetPropertyValue( VisualGridElement.FontPropertyKey, value );
        this.Invalidate();
      }
    }

    /// <summary>
    /// When true, the element paints plainly with its colors instead of through the theme.
    /// </summary>
    public bool OverrideUIStyle
    {
      get
      {
        object value = this.GetPropertyValue( VisualGridElement.OverrideUIStylePropertyKey );

        if( value != GridElementBase.PropertyNotSetObject )
          return ( bool )value;

        if( this.ParentElement != null )
          return this.ParentElement.OverrideUIStyle;

        if( m_gridControl != null )
          return m_gridControl.OverrideUIStyle;

        return false;
      }
      set
      {
        this.SetPropertyValue( VisualGridElement.OverrideUIStylePropertyKey, value );
        this.Invalidate();
      }
    }

    /// <summary>
    /// The element whose settings an unset setting of this one falls back to.
    /// </summary>
    internal virtual VisualGridElement ParentElement
    {
      get
      {
        return null;
      }
    }

    protected internal virtual void PaintBackground( GridPaintEventArgs e )
    {
      using( SolidBrush brush = new SolidBrush( e.DisplayVisualStyle.BackColor ) )
      {
        e.Graphics.FillRectangle( brush, e.DisplayRectangle );
      }
    }

    /// <summary>
    /// Tints the element while the mouse is over it.
    /// </summary>
    protected internal virtual void PaintHotState( GridPaintEventArgs e )
    {
      using( SolidBrush brush = new SolidBrush( Color.FromArgb( 64, SystemColors.HotTrack ) ) )
      {
        e.Graphics.FillRectangle( brush, e.DisplayRectangle );
      }
    }
  }
}
