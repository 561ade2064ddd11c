namespace Xceed.FileSystem
{
  /// <summary>
  /// Handles the event raised as the bytes of a file are processed.
  /// </summary>
  public delegate void ByteProgressionEventHandler( object sender, ByteProgressionEventArgs e );
}
