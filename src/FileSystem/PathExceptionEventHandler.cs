namespace Xceed.FileSystem
{
  /// <summary>
  /// Handles the event raised when a path is invalid; the handler may correct the path and retry.
  /// </summary>
  public delegate void PathExceptionEventHandler( object sender, PathExceptionEventArgs e );
}
