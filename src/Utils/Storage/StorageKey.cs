namespace Xceed.Utils.Storage
{
  /// <summary>
  /// Where an item's bytes sit: the storage, the disk, the offset of its header, and the sizes of
  /// the header, the data and the whole record. A key without a storage belongs to an item that has
  /// nothing stored yet.
  /// </summary>
  internal class StorageKey
  {
    public Storage Storage
    {
      get { return m_storage; }
      set { m_storage = value; }
    }

    public uint DiskNumber
    {
      get { return m_diskNumber; }
      set { m_diskNumber = value; }
    }

    public long Offset
    {
      get { return m_offset; }
      set { m_offset = value; }
    }

    public long HeaderSize
    {
      get { return m_headerSize; }
      set { m_headerSize = value; }
    }

    public long DataSize
    {
      get { return m_dataSize; }
      set { m_dataSize = value; }
    }

    public long TotalSize
    {
      get { return m_totalSize; }
      set { m_totalSize = value; }
    }

    private Storage m_storage;
    private uint m_diskNumber;
    private long m_offset;
    private long m_headerSize;
    private long m_dataSize;
    private long m_totalSize;
  }
}
