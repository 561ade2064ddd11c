using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace Xceed.Compression.LZMA
{
  /// <summary>
  /// LZMA with an end-of-stream marker, through the SharpCompress coder; the header is written
  /// here.
  /// </summary>
  internal class LzmaCompressor : Compressor
  {
    #region Fields

    private CompressionLevel m_level;
    private LZMAHeaderType m_headerType;

    #endregion

    #region Constructors

    public LzmaCompressor( CompressionLevel level, LZMAHeaderType headerType )
    {
      m_level = level;
      m_headerType = headerType;
    }

    #endregion

    #region Methods

    internal override Stream CreateStream( Stream output )
    {
      // Level 6 gives a 1 MB dictionary; each level doubles or halves it, from 64 KB to 8 MB.
      int dictionarySize = 1 << Math.Max( 16, Math.Min( 23, 14 + ( int )m_level ) );
      LzmaStream stream = new LzmaStream( new LzmaEncoderProperties( true, dictionarySize ), false, output );
      byte[] properties = stream.Properties;

      if( m_headerType == LZMAHeaderType.Zip )
        output.Write( new byte[] { 9, 20, ( byte )properties.Length, 0 }, 0, 4 );

      output.Write( properties, 0, properties.Length );

      if( m_headerType == LZMAHeaderType.Lzma )
        output.Write( new byte[] { 255, 255, 255, 255, 255, 255, 255, 255 }, 0, 8 );

      return stream;
    }

    #endregion
  }
}
