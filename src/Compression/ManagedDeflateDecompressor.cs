using System.IO;
using SharpCompress.Compressors;
using SharpCompress.Compressors.Deflate;

namespace Xceed.Compression
{
  /// <summary>
  /// Raw deflate (RFC 1951), through the SharpCompress decoder.
  /// </summary>
  internal class ManagedDeflateDecompressor : Decompressor
  {
    #region Constructors

    /// <summary>
    /// The callers pass false as the first argument; the package decoder has no switch for it.
    /// </summary>
    public ManagedDeflateDecompressor( bool reserved, bool enforceFormatIntegrity )
    {
      this.EnforceFormatIntegrity = enforceFormatIntegrity;
    }

    #endregion

    #region Methods

    internal override Stream CreateStream( Stream input )
    {
      return new DeflateStream( input, CompressionMode.Decompress );
    }

    #endregion
  }
}
