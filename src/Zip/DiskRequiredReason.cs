/*
 * Public counterpart of Xceed.Utils.Storage.DiskRequiredReason, matching its members and their
 * values 0 to 6 one for one.
 */
namespace Xceed.Zip
{
  public enum DiskRequiredReason
  {
    Reading,
    Updating,
    DiskFull,
    SplitSizeReached,
    Deleting,
    MovingExistingItems,
    Renaming
  }
}
