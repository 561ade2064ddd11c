namespace Xceed.Compression
{
  /// <summary>
  /// The unsafe deflate variant reads the same format, so the same decoder serves it. The sizes
  /// (-1 when unknown) are not needed: the decoder stops at the final block.
  /// </summary>
  internal class ManagedDeflateDecompressorUnsafe : ManagedDeflateDecompressor
  {
    public ManagedDeflateDecompressorUnsafe( long compressedSize, long uncompressedSize )
      : base( false, true )
    {
    }
  }
}
