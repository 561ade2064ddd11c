using System;

using Xceed.FileSystem;

namespace Xceed.Zip
{
  /// <summary>
  /// The arguments of ZipEvents.DiskRequired, raised when a split or spanned archive needs another
  /// part. A handler can point ZipFile at another file, and answers through Action.
  /// </summary>
  public class DiskRequiredEventArgs : EventArgs
  {
    internal DiskRequiredEventArgs( AbstractFile zipFile, int diskNumber, DiskRequiredReason reason, DiskRequiredAction action )
    {
      m_zipFile = zipFile;
      m_diskNumber = diskNumber;
      m_reason = reason;
      m_action = action;
    }

    /// <summary>
    /// The file that the part is read from or written to.
    /// </summary>
    public AbstractFile ZipFile
    {
      get { return m_zipFile; }
      set { m_zipFile = value; }
    }

    /// <summary>
    /// The part's number, from 1 like ZippedFile.DiskNumber.
    /// </summary>
    public int DiskNumber
    {
      get { return m_diskNumber; }
    }

    public DiskRequiredReason Reason
    {
      get { return m_reason; }
    }

    /// <summary>
    /// Continue when the part's file is there to use, else Fail.
    /// </summary>
    public DiskRequiredAction Action
    {
      get { return m_action; }
      set { m_action = value; }
    }

    private AbstractFile m_zipFile;
    private int m_diskNumber;
    private DiskRequiredReason m_reason;
    private DiskRequiredAction m_action;
  }
}
