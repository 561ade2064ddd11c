using System;
using System.Drawing;

namespace Xceed.Grid
{
  /// <summary>
  /// Paint data for a grid element: where to draw and the look to draw with.
  /// </summary>
  public class GridPaintEventArgs : EventArgs
  {
    /// <summary>
    /// The Graphics is only held here, and this class never disposes it.
    /// </summary>
    private Graphics m_graphics;
    private Point m_clientPosition;
    private Rectangle m_clientRectangle;
    private Rectangle m_displayRectangle;
    private StatelessVisualGridElementStyle m_displayVisualStyle;
    private int m_bottomBorderWidth;
    private bool m_printing;

    /// <summary>
    /// Every value is stored as given, without checks. All properties are get-only, so none can be
    /// replaced after construction, though the Graphics object itself can still change state.
    /// </summary>
    public GridPaintEventArgs( Graphics graphics, Point clientPosition, Rectangle clientRectangle, Rectangle displayRectangle, StatelessVisualGridElementStyle displayVisualStyle, int bottomBorderWidth, bool printing )
    {
      m_graphics = graphics;
      m_clientPosition = clientPosition;
      m_clientRectangle = clientRectangle;
      m_displayRectangle = displayRectangle;
      m_displayVisualStyle = displayVisualStyle;
      m_bottomBorderWidth = bottomBorderWidth;
      m_printing = printing;
    }

    public Graphics Graphics
    {
      get
      {
        return m_graphics;
      }
    }

    public Point ClientPosition
    {
      get
      {
        return m_clientPosition;
      }
    }

    public Rectangle ClientRectangle
    {
      get
      {
        return m_clientRectangle;
      }
    }

    /// <summary>
    /// The part of the element to paint, in the grid's client coordinates.
    /// </summary>
    public Rectangle DisplayRectangle
    {
      get
      {
        return m_displayRectangle;
      }
    }

    public StatelessVisualGridElementStyle DisplayVisualStyle
    {
      get
      {
        return m_displayVisualStyle;
      }
    }

    public int BottomBorderWidth
    {
      get
      {
        return m_bottomBorderWidth;
      }
    }

    public bool Printing
    {
      get
      {
        return m_printing;
      }
    }
  }
}
