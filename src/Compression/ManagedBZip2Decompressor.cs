using System.IO;
using SharpCompress.Compressors;
using SharpCompress.Compressors.BZip2;

namespace Xceed.Compression
{
  /// <summary>
  /// BZip2, through the SharpCompress decoder. The variant is '\0' for BZip2 and '\u0001' for
  /// BWT; the same decoder serves both.
  /// </summary>
  internal class ManagedBZip2Decompressor : Decompressor
  {
    #region Fields

    private char m_variant;

    #endregion

    #region Constructors

    public ManagedBZip2Decompressor( char variant )
    {
      m_variant = variant;
    }

    #endregion

    #region Methods

    internal override Stream CreateStream( Stream input )
    {
      return new BZip2Stream( input, CompressionMode.Decompress, false );
    }

    #endregion
  }
}
