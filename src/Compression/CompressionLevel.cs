namespace Xceed.Compression
{
  /// <summary>
  /// The values are the codecs' 0 to 9 levels; the codecs take them cast to int.
  /// </summary>
  public enum CompressionLevel
  {
    NoCompression = 0,
    Normal = 6
  }
}
