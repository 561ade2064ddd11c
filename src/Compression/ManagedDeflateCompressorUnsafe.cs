namespace Xceed.Compression
{
  /// <summary>
  /// The unsafe deflate variant writes the same format, so the same coder serves it.
  /// </summary>
  internal class ManagedDeflateCompressorUnsafe : ManagedDeflateCompressor
  {
    public ManagedDeflateCompressorUnsafe( CompressionLevel level )
      : base( ( int )level )
    {
    }
  }
}
