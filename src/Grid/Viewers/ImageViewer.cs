using System;
using System.Drawing;
using System.IO;

namespace Xceed.Grid.Viewers
{
  /// <summary>
  /// Shows a cell value that holds an image (an Image, an Icon or the bytes of an image file) as
  /// that image over the whole cell.
  /// </summary>
  public class ImageViewer : CellViewerManager
  {
    public ImageViewer()
    {
    }

    /// <summary>
    /// An Image is returned as it is, an Icon as a bitmap, and bytes are decoded; anything else
    /// gives null.
    /// </summary>
    public static Image GetImageFromObject( object value )
    {
      Image image = value as Image;

      if( image != null )
        return image;

      Icon icon = value as Icon;

      if( icon != null )
        return icon.ToBitmap();

      byte[] bytes = value as byte[];

      if( ( bytes != null ) && ( bytes.Length > 0 ) )
      {
        using( MemoryStream stream = new MemoryStream( bytes ) )
        {
          using( Image decoded = Image.FromStream( stream ) )
          {
            return new Bitmap( decoded );
          }
        }
      }

      return null;
    }

    protected override ImageArea DefaultImageArea
    {
      get
      {
        return ImageArea.AllContent;
      }
    }

    protected override Image GetImageCore( object value, CellImageFormatInfo formatInfo, GridElement gridElement )
    {
      return ImageViewer.GetImageFromObject( value );
    }

    protected override string GetTextCore( object value, CellTextFormatInfo formatInfo, GridElement gridElement )
    {
      return string.Empty;
    }
  }
}
