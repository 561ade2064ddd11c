namespace Xceed.Zip.Sfx
{
  /// <summary>
  /// The self-extractor written in front of an archive (ZipArchive.SfxPrefix).
  /// </summary>
  public class SfxPrefix
  {
  }
}
