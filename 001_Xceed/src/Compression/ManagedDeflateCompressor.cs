using System.IO;
using SharpCompress.Compressors;
using SharpCompress.Compressors.Deflate;

namespace Xceed.Compression
{
  /// <summary>
  /// Raw deflate (RFC 1951), through the SharpCompress coder.
  /// </summary>
  internal class ManagedDeflateCompressor : Compressor
  {
    #region Fields

    private int m_level;

    #endregion

    #region Constructors

    public ManagedDeflateCompressor( int level )
    {
      m_level = level;
    }

    #endregion

    #region Methods

    internal override Stream CreateStream( Stream output )
    {
      return new DeflateStream( output, CompressionMode.Compress, ( SharpCompress.Compressors.Deflate.CompressionLevel )m_level );
    }

    #endregion
  }
}
