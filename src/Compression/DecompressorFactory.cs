using Xceed.Compression.LZMA;

namespace Xceed.Compression
{
  public static class DecompressorFactory
  {
    /// <summary>
    /// Reads the .lzma framing, sizes unknown.
    /// </summary>
    public static Decompressor CreateLzmaDecompressor()
    {
      return CreateLzmaDecompressor( -1, -1, LZMAHeaderType.Lzma );
    }

    /// <summary>
    /// Sizes of -1 mean unknown; the compressed size counts the header.
    /// </summary>
    public static Decompressor CreateLzmaDecompressor( long compressedSize, long uncompressedSize, LZMAHeaderType headerType )
    {
      return new LzmaDecompressor( compressedSize, uncompressedSize, headerType );
    }
  }
}
