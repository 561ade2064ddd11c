using System.IO;
using SharpCompress.Compressors;
using SharpCompress.Compressors.Deflate64;

namespace Xceed.Compression
{
  /// <summary>
  /// Deflate64, through the SharpCompress decoder.
  /// </summary>
  internal class ManagedDeflate64Decompressor : Decompressor
  {
    #region Constructors

    /// <summary>
    /// The callers pass false as the first argument; the package decoder has no switch for it.
    /// </summary>
    public ManagedDeflate64Decompressor( bool reserved, bool enforceFormatIntegrity )
    {
      this.EnforceFormatIntegrity = enforceFormatIntegrity;
    }

    #endregion

    #region Methods

    internal override Stream CreateStream( Stream input )
    {
      return new Deflate64Stream( input, CompressionMode.Decompress );
    }

    #endregion
  }
}
