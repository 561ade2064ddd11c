/*
 * Event data for folder scanning, adding nothing to the base properties.
 */
using Xceed.FileSystem;

namespace Xceed.FileSystem
{
  public class ScanningFolderEventArgs : FileSystemEventArgs
  {
    public ScanningFolderEventArgs()
    { 
    }
  }
}
