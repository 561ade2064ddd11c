namespace Xceed.FileSystem
{
  /// <summary>
  /// Handles the event raised when processing an item fails; the handler chooses the action.
  /// </summary>
  public delegate void ItemExceptionEventHandler( object sender, ItemExceptionEventArgs e );
}
