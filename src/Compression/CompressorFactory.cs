using Xceed.Compression.LZMA;

namespace Xceed.Compression
{
  public static class CompressorFactory
  {
    /// <summary>
    /// Writes the .lzma framing.
    /// </summary>
    public static Compressor CreateLzmaCompressor( CompressionLevel level )
    {
      return CreateLzmaCompressor( level, LZMAHeaderType.Lzma );
    }

    /// <summary>
    /// headerType picks the framing around the LZMA data. The one-argument overload passes Lzma.
    /// </summary>
    public static Compressor CreateLzmaCompressor( CompressionLevel level, LZMAHeaderType headerType )
    {
      return new LzmaCompressor( level, headerType );
    }
  }
}
