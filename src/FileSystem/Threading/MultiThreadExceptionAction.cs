namespace Xceed.FileSystem.Threading
{
  /// <summary>
  /// The answer of IMultiThreadItem.OnException. The first three values match those of
  /// ItemExceptionAction (Abort, Ignore, Retry), which FileSystemMultiThreadItem casts to this type.
  /// An exception that an item does not handle is thrown.
  /// </summary>
  public enum MultiThreadExceptionAction
  {
    ThrowException = 0,
    Abort = ThrowException,
    NotHandled = ThrowException,
    Ignore = 1,
    RetryFromStart = 2,
    RetryFromEnd = 3
  }
}
