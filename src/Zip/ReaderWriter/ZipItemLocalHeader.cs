using System;
using Xceed.Compression;

namespace Xceed.Zip.ReaderWriter
{
  /// <summary>
  /// Describes one item that ZipWriter writes: its name, comment, date, compression and
  /// encryption.
  /// </summary>
  public class ZipItemLocalHeader
  {
    public ZipItemLocalHeader()
    {
    }

    public ZipItemLocalHeader( string fileName )
    {
      m_fileName = fileName;
    }

    /// <summary>
    /// The item's name in the archive, with '/' between folders.
    /// </summary>
    public string FileName
    {
      get { return m_fileName; }
      set { m_fileName = value; }
    }

    public string Comment
    {
      get { return m_comment; }
      set { m_comment = value; }
    }

    /// <summary>
    /// The compression method; a value of 1000 or more selects the method's unsafe version.
    /// </summary>
    public CompressionMethod CompressionMethod
    {
      get { return m_compressionMethod; }
      set { m_compressionMethod = value; }
    }

    public CompressionLevel CompressionLevel
    {
      get { return m_compressionLevel; }
      set { m_compressionLevel = value; }
    }

    /// <summary>
    /// The encryption method used when EncryptionPassword isn't empty.
    /// </summary>
    public EncryptionMethod EncryptionMethod
    {
      get { return m_encryptionMethod; }
      set { m_encryptionMethod = value; }
    }

    public string EncryptionPassword
    {
      get { return m_encryptionPassword; }
      set { m_encryptionPassword = value; }
    }

    /// <summary>
    /// The WinZip AES key size in bits: 128, 192 or 256.
    /// </summary>
    public int EncryptionStrength
    {
      get { return m_encryptionStrength; }
      set { m_encryptionStrength = value; }
    }

    public bool IsFolder
    {
      get { return m_isFolder; }
      set { m_isFolder = value; }
    }

    public DateTime LastWriteDateTime
    {
      get { return m_lastWriteDateTime; }
      set { m_lastWriteDateTime = value; }
    }

    /// <summary>
    /// The size of a Stored item's data, which its local header then holds. ZipWriter sets it back
    /// to null once it has taken it.
    /// </summary>
    public long? UncompressedSize
    {
      get { return m_uncompressedSize; }
      set { m_uncompressedSize = value; }
    }

    public ZipItemLocalHeader Clone()
    {
      return ( ZipItemLocalHeader )this.MemberwiseClone();
    }

    private string m_fileName;
    private string m_comment = string.Empty;
    private CompressionMethod m_compressionMethod = CompressionMethod.Deflated;
    private CompressionLevel m_compressionLevel = CompressionLevel.Normal;
    private EncryptionMethod m_encryptionMethod = EncryptionMethod.Compatible;
    private string m_encryptionPassword;
    private int m_encryptionStrength = 128;
    private bool m_isFolder;
    private DateTime m_lastWriteDateTime = DateTime.Now;
    private long? m_uncompressedSize;
  }
}
