/*
 * Four ways to treat an existing file; Prompt is 0 and is therefore the enum's default value.
 */
namespace Xceed.Zip.Sfx
{
  public enum ExistingFileBehavior
  {
    Prompt,
    SkipAlways,
    OverwriteAlways,
    OverwriteOlderOnly
  }
}
