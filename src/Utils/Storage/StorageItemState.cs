/*
 * Item states as flags. NeedRepack is 3 and includes the NeedUpdate bit, so any item needing a
 * repack also tests as needing an update.
 */
using System;

namespace Xceed.Utils.Storage
{
  [Flags]
  internal enum StorageItemState
  {
    UpToDate = 0,
    NeedUpdate = 1,
    NeedRepack = NeedUpdate | 2,
    Discarded = 4,
    Unassigned = 8
  }
}
