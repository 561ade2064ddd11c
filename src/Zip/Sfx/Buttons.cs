/*
 * Thirteen button identifiers, from Ok at 0 to Refuse at 12.
 */
namespace Xceed.Zip.Sfx
{
  public enum Buttons
  {
    Ok,
    Cancel,
    Abort,
    Skip,
    AlwaysSkip,
    Yes,
    No,
    OverwriteAll,
    OverwriteNone,
    Continue,
    Exit,
    Agree,
    Refuse
  }
}
