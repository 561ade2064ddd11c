using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Xceed.Utils.XmlSerialization
{
  /// <summary>
  /// XmlSerializer form of an Image: its pixels as PNG bytes, which XmlSerializer writes in base64.
  /// </summary>
  public class XmlImage
  {
    public XmlImage()
    {
    }

    public XmlImage( Image image )
    {
      using( MemoryStream stream = new MemoryStream() )
      {
        image.Save( stream, ImageFormat.Png );
        m_data = stream.ToArray();
      }
    }

    public byte[] Data
    {
      get
      {
        return m_data;
      }
      set
      {
        m_data = value;
      }
    }

    public Image ToImage()
    {
      // The stream stays open: GDI+ reads from it for the image's whole life.
      return Image.FromStream( new MemoryStream( m_data ) );
    }

    private byte[] m_data;
  }
}
