namespace Xceed.FileSystem
{
  /// <summary>
  /// Handles the event raised when a folder's items are about to be listed.
  /// </summary>
  public delegate void ScanningFolderEventHandler( object sender, ScanningFolderEventArgs e );
}
