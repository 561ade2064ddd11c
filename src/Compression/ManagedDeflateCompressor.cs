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
      Stream stream = new DeflateStream( output, CompressionMode.Compress, ( SharpCompress.Compressors.Deflate.CompressionLevel )m_level );

      // The coder ends no data into which nothing was written; an empty write and a flush start
      // it, so that closing writes the empty final block (03 00) that raw deflate needs.
      stream.Write( new byte[ 0 ], 0, 0 );
      stream.Flush();

      return stream;
    }

    #endregion
  }
}
