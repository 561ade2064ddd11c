using System;
using System.Text;

namespace Xceed.Zip.ReaderWriter
{
  /// <summary>
  /// The values ZipWriter writes in the end of central directory record: the archive comment.
  /// </summary>
  public class ZipEndHeader
  {
    public ZipEndHeader()
    {
    }

    /// <summary>
    /// The archive comment, stored in the system's default code page. Its length is kept in bytes,
    /// as the record holds it.
    /// </summary>
    public string Comment
    {
      get { return m_zipComment; }
      set
      {
        string comment = ( value == null ) ? string.Empty : value;
        int length = Encoding.Default.GetByteCount( comment );

        if( length > 0xFFFF )
          throw new ArgumentException( "The comment is longer than the 65535 bytes a zip file can hold.", "value" );

        m_zipComment = comment;
        m_zipCommentLength = ( ushort )length;
      }
    }

    internal string m_zipComment = string.Empty;
    internal ushort m_zipCommentLength;
  }
}
