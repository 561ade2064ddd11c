using Xceed.FileSystem;

namespace Xceed.Zip
{
  /// <summary>
  /// Defines the method that will handle the ReadingZipItemProgressionEvent. This event
  /// is raised when the reading of a zip item is occuring to indicate the progression
  /// of the reading action.
  /// </summary>
  public delegate void ReadingZipItemProgressionEventHandler(object sender, ItemProgressionEventArgs e);
}
