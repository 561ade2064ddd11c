using System;
using System.IO;
using SharpCompress.Compressors.PPMd;
using Xceed.Utils.Streams;

namespace Xceed.Compression
{
  /// <summary>
  /// PPMd variant I revision 1 (zip method 98), through the SharpCompress coder. The 2-byte header
  /// is written by CompressedStream.SetupPPMdCompression.
  /// </summary>
  internal class ManagedPPMdCompressor : IDisposable
  {
    #region Fields

    private PpmdProperties m_properties;
    private Stream m_stream;

    #endregion

    #region Constructors

    internal ManagedPPMdCompressor( byte[] header )
    {
      m_properties = new PpmdProperties( header );
    }

    #endregion

    #region Methods

    /// <summary>
    /// Output must be the same stream on each call until endOfData ends the compressed data.
    /// </summary>
    public void Compress( byte[] buffer, int offset, int count, bool endOfData, Stream output )
    {
      if( m_stream == null )
        m_stream = new PpmdStream( m_properties, new TransientStream( output ), true );

      m_stream.Write( buffer, offset, count );

      if( endOfData )
      {
        m_stream.Close();
        m_stream = null;
      }
    }

    public void Dispose()
    {
      m_stream = null;
    }

    #endregion
  }
}
