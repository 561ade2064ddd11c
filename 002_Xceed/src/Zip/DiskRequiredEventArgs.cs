using System;

namespace Xceed.Zip
{
  /// <summary>
  /// The arguments of ZipEvents.DiskRequired, raised when a split or spanned archive needs another
  /// part.
  /// </summary>
  public class DiskRequiredEventArgs : EventArgs
  {
  }
}
