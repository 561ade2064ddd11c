using System;
using System.IO;

namespace Xceed.FileSystem.Threading
{
  /// <summary>
  /// An item that a multi-thread manager sets up, processes (possibly on a worker thread) and
  /// completes.
  /// </summary>
  public interface IMultiThreadItem
  {
    string DisplayName { get; }

    Exception Exception { get; set; }

    bool Aborted { get; set; }

    bool CanBeProcessed();

    void Setup( Stream outputStream );

    void Process( out Exception exception );

    void ProcessEnded( Exception exception );

    Stream OpenPhysicalDestination();

    MultiThreadExceptionAction OnException( Exception exception );

    void Complete( bool success, Exception exception );

    void Reset();
  }
}
