namespace Xceed.Zip.ReaderWriter
{
  /// <summary>
  /// The header of one item ZipWriter writes. Its data always ends with a data descriptor, since
  /// the CRC and sizes are known only after the data.
  /// </summary>
  internal class ReaderWriterItemInfo : ItemHeader
  {
    public ReaderWriterItemInfo( ZipItemLocalHeader zipItemLocalHeader )
      : base( zipItemLocalHeader.FileName )
    {
      this.HasDescriptorHeader = true;
      this.EncryptionStrength = zipItemLocalHeader.EncryptionStrength;
    }

    /// <summary>
    /// The extra fields ZipWriter knows how to write.
    /// </summary>
    public static ExtraHeaderList AvailableExtraHeaders
    {
      get { return mg_availableExtraHeaders; }
    }

    /// <summary>
    /// Set once the item's header is written with its final values and no data follows it.
    /// </summary>
    public bool Streaming
    {
      get { return m_streaming; }
      set { m_streaming = value; }
    }

    private static ExtraHeaderList mg_availableExtraHeaders = new ExtraHeaderList()
    {
      new UnicodeExtraHeader(),
      new FileTimesExtraHeader(),
      new ExtendedTimeStampExtraHeader(),
      new UTF8FilenameExtraHeader(),
      new UTF8CommentExtraHeader()
    };

    private bool m_streaming;
  }
}
