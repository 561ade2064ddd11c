/*
 * Carries the cell that a cell viewer is painting, alongside the graphics, positions, rectangles,
 * style, border width and printing flag that the base paint arguments hold.
 */
using System.Drawing;
using System.Windows.Forms;


namespace Xceed.Grid.Viewers
{
  public class CellViewerPaintEventArgs : GridPaintEventArgs
  {
    private Cell m_cell;

    /// <summary>
    /// Without a style argument, a new StatelessVisualGridElementStyle is created and passed to the
    /// full constructor.
    /// </summary>
    public CellViewerPaintEventArgs( Cell cell, Graphics graphics, Point clientPosition, Rectangle clientRectangle, Rectangle displayRectangle, int bottomBorderWidth, bool printing )
      : this( cell, graphics, clientPosition, clientRectangle, displayRectangle, new StatelessVisualGridElementStyle(), bottomBorderWidth, printing )
    {
    }

    public CellViewerPaintEventArgs( Cell cell, Graphics graphics, Point clientPosition, Rectangle clientRectangle, Rectangle displayRectangle, StatelessVisualGridElementStyle displayVisualStyle, int bottomBorderWidth, bool printing )
       : base( graphics, clientPosition, clientRectangle, displayRectangle, displayVisualStyle, bottomBorderWidth, printing )
    {
      m_cell = cell;
    }

    public Cell Cell
    {
      get
      {
        return m_cell;
      }
    }
  }
}
