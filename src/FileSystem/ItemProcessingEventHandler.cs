namespace Xceed.FileSystem
{
  /// <summary>
  /// Handles the events raised when an item is added to an operation, and when properties are applied to it.
  /// </summary>
  public delegate void ItemProcessingEventHandler( object sender, ItemProcessingEventArgs e );
}
