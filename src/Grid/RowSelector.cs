using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Grid
{
  /// <summary>
  /// The marker beside a row in the row selector pane. It shows the pane's image for the row's
  /// state: the current row's image, else the selected row's, else the default one.
  /// </summary>
  public class RowSelector : VisualGridElement
  {
    internal static readonly Type RowSelectorType = typeof( RowSelector );

    /// <summary>
    /// The built-in images (insertion, edition, current), loaded once and shared.
    /// </summary>
    private static ImageList mg_defaultImageList;

    private Row m_row;

    internal RowSelector( Row row )
    {
      m_row = row;
    }

    public Row Row
    {
      get
      {
        return m_row;
      }
    }

    internal override VisualGridElement ParentElement
    {
      get
      {
        return m_row;
      }
    }

    /// <summary>
    /// Draws the image centered in the bounds. An index of -2 asks for the built-in image, which
    /// only the current row has; an index outside the image list draws nothing.
    /// </summary>
    internal void PaintImage( Graphics graphics, Rectangle bounds, RowSelectorPane pane, bool current, bool selected )
    {
      int index = current ? pane.CurrentImageIndex : ( selected ? pane.SelectedImageIndex : pane.DefaultImageIndex );
      ImageList imageList = pane.ImageList;

      if( index == -2 )
      {
        if( !current )
          return;

        if( mg_defaultImageList == null )
          mg_defaultImageList = RowSelectorPane.GetDefaultImageList();

        // The current row's image is the last of the built-in ones.
        imageList = mg_defaultImageList;
        index = imageList.Images.Count - 1;
      }

      if( ( imageList == null ) || ( index < 0 ) || ( index >= imageList.Images.Count ) )
        return;

      Size size = imageList.ImageSize;

      imageList.Draw( graphics, bounds.X + ( bounds.Width - size.Width ) / 2, bounds.Y + ( bounds.Height - size.Height ) / 2, index );
    }
  }
}
