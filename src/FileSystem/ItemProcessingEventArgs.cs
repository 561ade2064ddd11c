/*
 * Event data for an item about to be processed, whose Excluded flag, false by default, a handler
 * may set.
 */
using System;
using Xceed.FileSystem;

namespace Xceed.FileSystem
{
  public class ItemProcessingEventArgs : FileSystemEventArgs
  {
    protected Boolean ExcludedInternal = false;

    public ItemProcessingEventArgs()
    {
    }

    public Boolean Excluded
    {
      get
      {
        return ExcludedInternal;
      }
      set
      {
        ExcludedInternal = value;
      }
    }
  }
}
