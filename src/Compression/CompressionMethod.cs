namespace Xceed.Compression
{
  /// <summary>
  /// The values are the zip method ids, so the zip code casts between this enum and its own. A
  /// value plus 1000 selects the unsafe implementation of the same method.
  /// </summary>
  public enum CompressionMethod
  {
    Stored = 0,
    Deflated = 8,
    Deflated64 = 9,
    BZip2 = 12,
    LZMA = 14,
    BWT = 18,
    PPMd = 98
  }
}
