namespace Xceed.Compression.LZMA
{
  /// <summary>
  /// The framing around LZMA data. Zip: the 2-byte SDK version, the 2-byte size of the properties
  /// and the properties (APPNOTE 5.8.8). Lzma: the 5 bytes of properties and the 8-byte
  /// uncompressed size of the .lzma format, all ones when unknown.
  /// </summary>
  public enum LZMAHeaderType
  {
    Zip,
    Lzma
  }
}
