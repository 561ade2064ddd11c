using System.IO;
using Xceed.Utils.Streams;

namespace Xceed.Compression
{
  /// <summary>
  /// Compresses data handed to it in pieces. Each derived class names its coder through
  /// CreateStream.
  /// </summary>
  public abstract class Compressor
  {
    #region Fields

    private MemoryStream m_output;
    private Stream m_stream;

    #endregion

    #region Methods

    /// <summary>
    /// Returns the number of bytes of compressedBuffer that hold compressed data. With endOfData
    /// the compressed data is ended, and the next call starts new compressed data.
    /// </summary>
    public int Compress( byte[] buffer, int offset, int count, bool endOfData, out byte[] compressedBuffer )
    {
      if( m_stream == null )
      {
        m_output = new MemoryStream();
        m_stream = this.CreateStream( new TransientStream( m_output ) );
      }

      m_stream.Write( buffer, offset, count );

      if( endOfData )
      {
        m_stream.Close();
        m_stream = null;
      }

      compressedBuffer = m_output.ToArray();
      m_output.SetLength( 0 );

      return compressedBuffer.Length;
    }

    /// <summary>
    /// Returns a stream that compresses what is written to it into output, and ends the compressed
    /// data when it is closed.
    /// </summary>
    internal abstract Stream CreateStream( Stream output );

    #endregion
  }
}
