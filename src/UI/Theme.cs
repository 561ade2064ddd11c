using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Xceed.UI
{
  /// <summary>
  /// Paints the parts of the controls: classic 3D parts through ControlPaint, or the system's
  /// visual styles where the theme uses them and they are on. Themes are compared by reference.
  /// </summary>
  public class Theme
  {
    private bool m_useVisualStyles;

    public Theme( bool useVisualStyles )
    {
      m_useVisualStyles = useVisualStyles;
    }

    private bool RendersVisualStyles
    {
      get
      {
        return m_useVisualStyles && Application.RenderWithVisualStyles;
      }
    }

    /// <summary>
    /// True when this theme paints with visual styles on Windows Vista or later.
    /// </summary>
    public bool GetIsThemeVisualRenderOnVista()
    {
      return this.RendersVisualStyles && ( Environment.OSVersion.Platform == PlatformID.Win32NT )
        && ( Environment.OSVersion.Version.Major >= 6 );
    }

    /// <summary>
    /// The background of the row selector pane: its color with a raised edge. The scale is the
    /// display's zoom; the parts are drawn at their natural size.
    /// </summary>
    public void PaintRowHeaderPane( Graphics graphics, Rectangle bounds, Color foreColor, Color backColor, double scale )
    {
      using( SolidBrush brush = new SolidBrush( backColor ) )
      {
        graphics.FillRectangle( brush, bounds );
      }

      ControlPaint.DrawBorder3D( graphics, bounds, Border3DStyle.RaisedInner );
    }

    public void PaintCheckBox( Graphics graphics, Rectangle bounds, CheckBoxUIState state, Color foreColor, Color backColor, double scale )
    {
      bool isChecked = ( state.Flags & CheckBoxUIState.Checked ) != 0;
      bool isMixed = ( state.Flags & CheckBoxUIState.Mixed ) != 0;

      if( this.RendersVisualStyles )
      {
        CheckBoxRenderer.DrawCheckBox( graphics, bounds.Location, isMixed ? CheckBoxState.MixedNormal
          : ( isChecked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal ) );
      }
      else if( isMixed )
      {
        ControlPaint.DrawMixedCheckBox( graphics, bounds, ButtonState.Checked );
      }
      else
      {
        ControlPaint.DrawCheckBox( graphics, bounds, isChecked ? ButtonState.Checked : ButtonState.Normal );
      }
    }
  }
}
