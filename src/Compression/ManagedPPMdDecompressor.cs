using System;
using System.IO;
using SharpCompress.Compressors.PPMd;
using Xceed.Utils.Streams;

namespace Xceed.Compression
{
  /// <summary>
  /// PPMd variant I revision 1 (zip method 98), through the SharpCompress decoder. The 2-byte
  /// header is read by CompressedStream.SetupPPMdDecompression.
  /// </summary>
  internal class ManagedPPMdDecompressor : IDisposable
  {
    #region Fields

    private PpmdProperties m_properties;

    #endregion

    #region Constructors

    internal ManagedPPMdDecompressor( byte[] header )
    {
      m_properties = new PpmdProperties( header );
    }

    #endregion

    #region Methods

    /// <summary>
    /// Decompresses all the data of input into output; the data ends at its end mark.
    /// </summary>
    public void Decompress( Stream input, Stream output, ref bool endOfData )
    {
      using( Stream stream = this.CreateStream( new TransientStream( input ) ) )
        Decompressor.Copy( stream, output, true );

      endOfData = true;
    }

    internal Stream CreateStream( Stream input )
    {
      return new PpmdStream( m_properties, input, false );
    }

    public void Dispose()
    {
    }

    #endregion
  }
}
