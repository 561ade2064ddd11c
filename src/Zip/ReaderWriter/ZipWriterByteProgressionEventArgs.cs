using System;

namespace Xceed.Zip.ReaderWriter
{
  public class ZipWriterByteProgressionEventArgs : EventArgs
  {
    public ZipWriterByteProgressionEventArgs( ZipItemLocalHeader zipItemLocalHeader, long bytesProcessed )
    {
      m_zipItemLocalHeader = zipItemLocalHeader;
      m_bytesProcessed = bytesProcessed;
    }

    /// <summary>
    /// The item being written.
    /// </summary>
    public ZipItemLocalHeader ZipItemLocalHeader
    {
      get { return m_zipItemLocalHeader; }
    }

    /// <summary>
    /// The number of the item's uncompressed bytes written so far.
    /// </summary>
    public long BytesProcessed
    {
      get { return m_bytesProcessed; }
    }

    private ZipItemLocalHeader m_zipItemLocalHeader;
    private long m_bytesProcessed;
  }
}
