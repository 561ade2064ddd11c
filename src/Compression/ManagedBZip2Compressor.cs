using System.IO;
using SharpCompress.Compressors;
using SharpCompress.Compressors.BZip2;

namespace Xceed.Compression
{
  /// <summary>
  /// BZip2, through the SharpCompress coder, which always uses 900 KB blocks whatever the level.
  /// The variant is '\0' for BZip2 and '\u0001' for BWT; the same coder serves both.
  /// </summary>
  internal class ManagedBZip2Compressor : Compressor
  {
    #region Fields

    private char m_variant;

    #endregion

    #region Constructors

    public ManagedBZip2Compressor( int level, char variant )
    {
      m_variant = variant;
    }

    #endregion

    #region Methods

    internal override Stream CreateStream( Stream output )
    {
      return new BZip2Stream( output, CompressionMode.Compress, false );
    }

    #endregion
  }
}
