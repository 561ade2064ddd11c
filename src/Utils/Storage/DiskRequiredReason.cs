/*
 * Has the same seven members in the same order as Xceed.Zip.DiskRequiredReason, so values 0 to 6
 * line up.
 */
namespace Xceed.Utils.Storage
{
  internal enum DiskRequiredReason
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
