namespace Xceed.FileSystem
{
  /// <summary>
  /// Handles the events raised when an item starts being processed, and when it is completed.
  /// </summary>
  public delegate void ItemProgressionEventHandler( object sender, ItemProgressionEventArgs e );
}
