using System;
using System.Drawing;

namespace Xceed.Grid
{
  /// <summary>
  /// The look an element is painted with at one moment, such as a cell's colors while it is
  /// selected.
  /// </summary>
  public class StatelessVisualGridElementStyle
  {
    private Color m_backColor = SystemColors.Window;
    private Color m_foreColor = SystemColors.WindowText;
    private Font m_font = System.Windows.Forms.Control.DefaultFont;
    private bool m_overrideUIStyle;

    public StatelessVisualGridElementStyle()
    {
    }

    public Color BackColor
    {
      get
      {
        return m_backColor;
      }
      set
      {
        m_backColor = value;
      }
    }

    public Color ForeColor
    {
      get
      {
        return m_foreColor;
      }
      set
      {
        m_foreColor = value;
      }
    }

    public Font Font
    {
      get
      {
        return m_font;
      }
      set
      {
        m_font = value;
      }
    }

    public bool OverrideUIStyle
    {
      get
      {
        return m_overrideUIStyle;
      }
      set
      {
        m_overrideUIStyle = value;
      }
    }
  }
}
