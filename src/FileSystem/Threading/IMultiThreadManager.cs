namespace Xceed.FileSystem.Threading
{
  /// <summary>
  /// Runs the items that a copy queues; a destination sets it on the session.
  /// </summary>
  public interface IMultiThreadManager
  {
    void QueueItem( IMultiThreadItem item );

    void ProcessItems( bool wait );
  }
}
