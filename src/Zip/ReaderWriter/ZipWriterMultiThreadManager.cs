namespace Xceed.Zip.ReaderWriter
{
  /// <summary>
  /// Compresses the items queued with ZipWriter.QueueItem on several threads.
  /// </summary>
  public class ZipWriterMultiThreadManager : ZipMultiThreadManager
  {
    public ZipWriterMultiThreadManager()
      : base()
    {
    }

    public ZipWriterMultiThreadManager( int numThreads )
      : base( numThreads )
    {
    }

    public ZipWriterMultiThreadManager( int numThreads, int memoryPerThread )
      : base( numThreads, memoryPerThread )
    {
    }
  }
}
