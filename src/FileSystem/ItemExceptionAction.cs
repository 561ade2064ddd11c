namespace Xceed.FileSystem
{
  /// <summary>
  /// The answer of an ItemException or PathException handler. Throw is the same value as Abort,
  /// the session's default: the operation stops and the exception is thrown.
  /// </summary>
  public enum ItemExceptionAction
  {
    Abort = 0,
    Throw = Abort,
    Ignore = 1,
    Retry = 2
  }
}
