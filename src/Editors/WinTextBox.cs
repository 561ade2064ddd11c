using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Editors
{
  /// <summary>
  /// A text editor: a TextBoxArea inside a border of the chosen style, kept off the border by the
  /// text padding.
  /// </summary>
  public class WinTextBox : Control
  {
    private TextBoxArea m_textBoxArea;
    private EnhancedBorderStyle m_borderStyle = EnhancedBorderStyle.Fixed3D;
    private Margins m_textPadding;

    public WinTextBox()
    {
      m_textBoxArea = new TextBoxArea();
      m_textBoxArea.TextChanged += new EventHandler( this.TextBoxArea_TextChanged );
      this.Controls.Add( m_textBoxArea );

      // The border is drawn along the edges of the client rectangle, so a resize must repaint the
      // whole control or old border lines stay on screen.
      this.SetStyle( ControlStyles.ResizeRedraw, true );
      this.BackColor = SystemColors.Window;
      this.Size = new Size( 100, 20 );
    }

    public TextBoxArea TextBoxArea
    {
      get
      {
        return m_textBoxArea;
      }
    }

    public override string Text
    {
      get
      {
        return m_textBoxArea.Text;
      }
      set
      {
        m_textBoxArea.Text = value;
      }
    }

    public EnhancedBorderStyle BorderStyle
    {
      get
      {
        return m_borderStyle;
      }
      set
      {
        m_borderStyle = value;
        // A new style changes the border width, so the area is laid out again; the repaint redraws
        // the border itself.
        this.PerformLayout();
        this.Invalidate();
      }
    }

    public Margins TextPadding
    {
      get
      {
        return m_textPadding;
      }
      set
      {
        m_textPadding = value;
        this.PerformLayout();
      }
    }

    private int BorderWidth
    {
      get
      {
        // Must match the border OnPaint draws: Fixed3D is 2 pixels, FixedSingle 1, any other style
        // 0.
        return ( m_borderStyle == EnhancedBorderStyle.Fixed3D ) ? 2 : ( ( m_borderStyle == EnhancedBorderStyle.FixedSingle ) ? 1 : 0 );
      }
    }

    protected override void OnLayout( LayoutEventArgs e )
    {
      base.OnLayout( e );

      int border = this.BorderWidth;
      Rectangle bounds = this.ClientRectangle;

      // For a 100 x 20 control with Fixed3D and a padding of 1 on each side, the border leaves (2,
      // 2, 96, 16) and the padding leaves (3, 3, 94, 14).
      bounds.Inflate( -border, -border );
      bounds = new Rectangle( bounds.X + m_textPadding.Left, bounds.Y + m_textPadding.Top,
        bounds.Width - m_textPadding.Left - m_textPadding.Right, bounds.Height - m_textPadding.Top - m_textPadding.Bottom );

      // A single-line text box keeps its own height, so it is centered vertically.
      int height = Math.Min( bounds.Height, m_textBoxArea.PreferredHeight );

      // Border and padding wider than the control give a negative width or height, so both are
      // clamped at zero.
      m_textBoxArea.Bounds = new Rectangle( bounds.X, bounds.Y + ( bounds.Height - height ) / 2,
        Math.Max( 0, bounds.Width ), Math.Max( 0, height ) );
    }

    protected override void OnPaint( PaintEventArgs e )
    {
      base.OnPaint( e );

      if( m_borderStyle == EnhancedBorderStyle.Fixed3D )
        ControlPaint.DrawBorder3D( e.Graphics, this.ClientRectangle, Border3DStyle.Sunken );
      else if( m_borderStyle == EnhancedBorderStyle.FixedSingle )
        ControlPaint.DrawBorder( e.Graphics, this.ClientRectangle, SystemColors.WindowFrame, ButtonBorderStyle.Solid );
    }

    protected override void OnBackColorChanged( EventArgs e )
    {
      base.OnBackColorChanged( e );
      // The area paints its own background, so it takes this color to match the padding around it.
      m_textBoxArea.BackColor = this.BackColor;
    }

    protected override void OnForeColorChanged( EventArgs e )
    {
      base.OnForeColorChanged( e );
      m_textBoxArea.ForeColor = this.ForeColor;
    }

    private void TextBoxArea_TextChanged( object sender, EventArgs e )
    {
      // Handlers of this control's TextChanged also see edits typed into the area.
      this.OnTextChanged( e );
    }
  }
}
