using System;
using System.Globalization;
using System.IO;
using System.Text;

using Xceed.Compression;
using Xceed.Utils.Dates;
using Xceed.Utils.Streams;

namespace Xceed.Zip
{
  /// <summary>
  /// One zip entry's local and central header in memory (APPNOTE 4.3.7, 4.3.9, 4.3.12): it writes
  /// and reads local headers, central headers and data descriptors, with the Zip64 and AES fields,
  /// DOS and NTFS times, and names and comments in the OEM code page or UTF-8.
  /// </summary>
  internal class ItemHeader : Xceed.Utils.Storage.StorageItem
  {
    public const uint LocalHeaderSignature = 0x04034b50;
    public const uint CentralHeaderSignature = 0x02014b50;
    public const uint DescriptorHeaderSignature = 0x08074b50;

    public ItemHeader( string fullName )
      : base( fullName )
    {
      m_isFolder = ( fullName != null ) && fullName.EndsWith( Xceed.Utils.Paths.Path.DirectorySeparatorString );

      // A folder's attributes hold the Directory flag, as reading an archive sets it.
      if( m_isFolder )
        m_fileAttributes = FileAttributes.Directory;
    }

    #region Properties

    /// <summary>
    /// The name as a zip stores it: '/' separators, no leading separator, a folder ends with '/'.
    /// </summary>
    public string ZipName
    {
      get
      {
        string name = ( this.FullName == null ) ? string.Empty : this.FullName.Replace( '\\', '/' ).TrimStart( '/' );

        if( m_isFolder && ( name.Length > 0 ) && !name.EndsWith( "/" ) )
          name += "/";

        return name;
      }
    }

    public ulong CompressedSizeUnsigned
    {
      get { return m_compressedSize; }
      set { m_compressedSize = value; }
    }

    public ulong UncompressedSizeUnsigned
    {
      get { return m_uncompressedSize; }
      set { m_uncompressedSize = value; }
    }

    public long CompressedSize
    {
      get { return ( long )m_compressedSize; }
      set { m_compressedSize = ( ulong )value; }
    }

    public long UncompressedSize
    {
      get { return ( long )m_uncompressedSize; }
      set { m_uncompressedSize = ( ulong )value; }
    }

    public uint Crc32
    {
      get { return m_crc32; }
      set { m_crc32 = value; }
    }

    /// <summary>
    /// The real compression method; an AES entry stores 99 on disk and this one in its AES field.
    /// </summary>
    public ZipCompressionMethod CompressionMethod
    {
      get { return m_compressionMethod; }
      set { m_compressionMethod = value; }
    }

    public CompressionLevel CompressionLevel
    {
      get { return m_compressionLevel; }
      set { m_compressionLevel = value; }
    }

    public DateTime LastModifiedDateTime
    {
      get { return m_lastModifiedDateTime; }
      set { m_lastModifiedDateTime = value; }
    }

    public DateTime CreationDateTime
    {
      get { return m_creationDateTime; }
      set
      {
        m_creationDateTime = value;
        m_hasCreationDateTime = true;
      }
    }

    public DateTime LastAccessedDateTime
    {
      get { return m_lastAccessedDateTime; }
      set
      {
        m_lastAccessedDateTime = value;
        m_hasLastAccessDateTime = true;
      }
    }

    public bool HasCreationDateTime
    {
      get { return m_hasCreationDateTime; }
      set { m_hasCreationDateTime = value; }
    }

    public bool HasLastAccessDateTime
    {
      get { return m_hasLastAccessDateTime; }
      set { m_hasLastAccessDateTime = value; }
    }

    public bool Encrypted
    {
      get { return m_encrypted; }
      set { m_encrypted = value; }
    }

    public EncryptionMethod EncryptionMethod
    {
      get { return m_encryptionMethod; }
      set { m_encryptionMethod = value; }
    }

    /// <summary>
    /// The AES key size in bits: 128, 192 or 256.
    /// </summary>
    public int EncryptionStrength
    {
      get { return m_encryptionStrength; }
      set { m_encryptionStrength = value; }
    }

    /// <summary>
    /// The ZipCrypto check value for writing: with a data descriptor the CRC isn't known before the
    /// data, so the DOS time of the last modification stands in (its high byte is checked).
    /// </summary>
    public long EncryptionKey
    {
      get
      {
        if( !m_hasDescriptorHeader )
          return ( long )( m_crc32 >> 16 );

        ushort time, date;
        Dates.ToDosDateTime( m_lastModifiedDateTime, out time, out date );

        return time;
      }
    }

    /// <summary>
    /// The DOS time as read from the archive: the check value of an entry with a data descriptor,
    /// whatever its dates became since.
    /// </summary>
    public long OriginalEncryptionKey
    {
      get { return m_originalEncryptionKey; }
      set { m_originalEncryptionKey = value; }
    }

    public FileAttributes FileAttributes
    {
      get { return m_fileAttributes; }
      set { m_fileAttributes = value; }
    }

    public string FileComment
    {
      get { return m_fileComment; }
      set { m_fileComment = ( value == null ) ? string.Empty : value; }
    }

    public bool HasDescriptorHeader
    {
      get { return m_hasDescriptorHeader; }
      set { m_hasDescriptorHeader = value; }
    }

    /// <summary>
    /// When true the local header carries the Zip64 field (both sizes) and the data descriptor
    /// 8-byte sizes, as needed when the sizes aren't known before the data is written.
    /// </summary>
    public bool HasZip64ExtraHeader
    {
      get { return m_hasZip64ExtraHeader; }
      set { m_hasZip64ExtraHeader = value; }
    }

    public bool IsFolder
    {
      get { return m_isFolder; }
      set { m_isFolder = value; }
    }

    /// <summary>
    /// General purpose bit 11: the name and comment are UTF-8.
    /// </summary>
    public bool LanguageEncoding
    {
      get { return m_languageEncoding; }
      set { m_languageEncoding = value; }
    }

    /// <summary>
    /// With LanguageEncoding, UTF-8 is used only when the name or comment isn't plain ASCII.
    /// </summary>
    public bool UnicodeOnNonASCIIOnly
    {
      get { return m_unicodeOnNonASCIIOnly; }
      set { m_unicodeOnNonASCIIOnly = value; }
    }

    /// <summary>
    /// Names that aren't UTF-8 use the machine's OEM code page instead of code page 437.
    /// </summary>
    public bool UseLocalMachineOEMCodePageForFilenames
    {
      get { return m_useLocalMachineOEMCodePageForFilenames; }
      set { m_useLocalMachineOEMCodePageForFilenames = value; }
    }

    /// <summary>
    /// The character that replaces one the code page can't hold; 0 keeps the code page's own.
    /// </summary>
    public byte UnknownCharacterFallbackConversion
    {
      get { return m_unknownCharacterFallbackConversion; }
      set { m_unknownCharacterFallbackConversion = value; }
    }

    public bool UseUnsafeCompressionMethodVersions
    {
      get { return m_useUnsafeCompressionMethodVersions; }
      set { m_useUnsafeCompressionMethodVersions = value; }
    }

    /// <summary>
    /// General purpose bit 1 of an LZMA entry: the data ends with an end-of-stream marker.
    /// </summary>
    public bool UsesLZMAEndOfStreamMarker
    {
      get { return m_usesLZMAEndOfStreamMarker; }
      set { m_usesLZMAEndOfStreamMarker = value; }
    }

    public uint LocalHeaderDisk
    {
      get { return m_localHeaderDisk; }
      set { m_localHeaderDisk = value; }
    }

    public ulong LocalHeaderOffsetUnsigned
    {
      get { return m_localHeaderOffset; }
      set { m_localHeaderOffset = value; }
    }

    public long LocalHeaderOffset
    {
      get { return ( long )m_localHeaderOffset; }
      set { m_localHeaderOffset = ( ulong )value; }
    }

    /// <summary>
    /// The extra fields kept with the entry, except the Zip64 and AES ones, which are made from
    /// the header's values.
    /// </summary>
    public ExtraHeaderList ExtraHeaders
    {
      get { return m_extraHeaders; }
    }

    /// <summary>
    /// The name's bytes as the header field holds them (last read or written).
    /// </summary>
    internal byte[] RawName
    {
      get { return m_rawName; }
    }

    internal byte[] RawComment
    {
      get { return m_rawComment; }
    }

    #endregion

    #region Writing

    public static ushort SafeUInt16( int value )
    {
      return ( value >= 0xFFFF ) ? ( ushort )0xFFFF : ( ushort )value;
    }

    public static uint SafeUInt32( ulong value )
    {
      return ( value >= 0xFFFFFFFF ) ? 0xFFFFFFFF : ( uint )value;
    }

    public void WriteLocalHeader( BinaryWriter writer, TransientData data, ExtraHeaderList availableExtraHeaders )
    {
      bool zip64 = m_hasZip64ExtraHeader || ( m_compressedSize >= 0xFFFFFFFF ) || ( m_uncompressedSize >= 0xFFFFFFFF );
      ushort flags = this.PrepareText( false );
      int extraLength = this.PrepareExtraHeaders( data, availableExtraHeaders, false, zip64 );
      ushort time, date;

      Dates.ToDosDateTime( m_lastModifiedDateTime, out time, out date );

      writer.Write( LocalHeaderSignature );
      writer.Write( this.GetVersionNeeded( zip64 ) );
      writer.Write( flags );
      writer.Write( this.DiskCompressionMethod );
      writer.Write( time );
      writer.Write( date );
      writer.Write( m_crc32 );
      writer.Write( zip64 ? 0xFFFFFFFF : ( uint )m_compressedSize );
      writer.Write( zip64 ? 0xFFFFFFFF : ( uint )m_uncompressedSize );
      writer.Write( ( ushort )m_rawName.Length );
      writer.Write( ( ushort )extraLength );
      writer.Write( m_rawName );
      writer.Write( data.ExtraStream.GetBuffer(), 0, extraLength );
    }

    public void WriteCentralHeader( BinaryWriter writer, TransientData data, ExtraHeaderList availableExtraHeaders )
    {
      bool zip64 = m_hasZip64ExtraHeader || ( m_compressedSize >= 0xFFFFFFFF ) || ( m_uncompressedSize >= 0xFFFFFFFF )
        || ( m_localHeaderOffset >= 0xFFFFFFFF ) || ( m_localHeaderDisk >= 0xFFFF );
      ushort flags = this.PrepareText( true );
      int extraLength = this.PrepareExtraHeaders( data, availableExtraHeaders, true, true );
      ushort time, date;
      uint attributes = ( uint )m_fileAttributes & 0xFFFF & ~( uint )FileAttributes.Normal;

      if( m_isFolder )
        attributes |= ( uint )ZipDOSAttributes.Directory;

      Dates.ToDosDateTime( m_lastModifiedDateTime, out time, out date );

      writer.Write( CentralHeaderSignature );
      writer.Write( ( ushort )( ZipVersionField.OsDos | ZipVersionField.VerLZMA ) );
      writer.Write( this.GetVersionNeeded( zip64 ) );
      writer.Write( flags );
      writer.Write( this.DiskCompressionMethod );
      writer.Write( time );
      writer.Write( date );
      writer.Write( m_crc32 );
      writer.Write( SafeUInt32( m_compressedSize ) );
      writer.Write( SafeUInt32( m_uncompressedSize ) );
      writer.Write( ( ushort )m_rawName.Length );
      writer.Write( ( ushort )extraLength );
      writer.Write( checked( ( ushort )m_rawComment.Length ) );
      writer.Write( SafeUInt16( ( int )Math.Min( m_localHeaderDisk, 0xFFFF ) ) );
      writer.Write( ( ushort )0 ); // internal file attributes
      writer.Write( attributes );
      writer.Write( SafeUInt32( m_localHeaderOffset ) );
      writer.Write( m_rawName );
      writer.Write( data.ExtraStream.GetBuffer(), 0, extraLength );
      writer.Write( m_rawComment );
    }

    /// <summary>
    /// Writes the central header and returns the position where it starts once written (a part
    /// too full for it moves it on).
    /// </summary>
    public long WriteCentralHeader( Stream stream, out int writtenLength )
    {
      MemoryStream buffer = new MemoryStream();

      this.WriteCentralHeader( new BinaryWriter( buffer ), new TransientData(), null );

      writtenLength = ( int )buffer.Length;
      buffer.WriteTo( stream );

      return stream.Position - writtenLength;
    }

    /// <summary>
    /// The data descriptor: signature, CRC-32, then both sizes, on 8 bytes each when the local
    /// header had the Zip64 field.
    /// </summary>
    public byte[] WriteDescriptorHeader()
    {
      MemoryStream buffer = new MemoryStream( 24 );
      BinaryWriter writer = new BinaryWriter( buffer );

      writer.Write( DescriptorHeaderSignature );
      writer.Write( m_crc32 );

      if( m_hasZip64ExtraHeader )
      {
        writer.Write( m_compressedSize );
        writer.Write( m_uncompressedSize );
      }
      else
      {
        writer.Write( ( uint )m_compressedSize );
        writer.Write( ( uint )m_uncompressedSize );
      }

      return buffer.ToArray();
    }

    private ushort DiskCompressionMethod
    {
      get
      {
        if( m_encrypted && ( m_encryptionMethod == EncryptionMethod.WinZipAes ) )
          return ( ushort )ZipCompressionMethod.Unknown;

        return ( ushort )m_compressionMethod;
      }
    }

    private ushort GetVersionNeeded( bool zip64 )
    {
      ZipVersionField version = ZipVersionField.VerAny;

      if( m_isFolder || m_encrypted || ( m_compressionMethod == ZipCompressionMethod.Deflated ) )
        version = ZipVersionField.VerRecent;

      if( m_compressionMethod == ZipCompressionMethod.Deflated64 )
        version = ZipVersionField.VerDeflate64;

      if( zip64 )
        version = ZipVersionField.VerZip64;

      if( ( m_compressionMethod == ZipCompressionMethod.BZip2 ) || ( m_compressionMethod == ZipCompressionMethod.BWT ) )
        version = ZipVersionField.VerBZip2;

      // 5.1: WinZip AES.
      if( m_encrypted && ( m_encryptionMethod == EncryptionMethod.WinZipAes ) && ( version < ( ZipVersionField )51 ) )
        version = ( ZipVersionField )51;

      if( ( m_compressionMethod == ZipCompressionMethod.LZMA ) || ( m_compressionMethod == ZipCompressionMethod.PPMd ) )
        version = ZipVersionField.VerLZMA;

      return ( ushort )version;
    }

    /// <summary>
    /// Encodes the name and comment and returns the general purpose flags.
    /// </summary>
    private ushort PrepareText( bool central )
    {
      string name = this.ZipName;
      bool unicode = m_languageEncoding
        && ( !m_unicodeOnNonASCIIOnly || !IsAscii( name ) || !IsAscii( m_fileComment ) );
      Encoding encoding = this.GetTextEncoding( unicode );

      m_rawName = encoding.GetBytes( name );
      m_rawComment = encoding.GetBytes( m_fileComment );

      if( m_rawName.Length > 0xFFFF )
        throw new PathTooLongException( "The item name is longer than a zip header can hold." );

      ZipGeneralBitFlags flags = 0;

      if( m_encrypted )
        flags |= ZipGeneralBitFlags.Encrypted;

      if( m_hasDescriptorHeader )
        flags |= ZipGeneralBitFlags.DescriptorHeader;

      if( unicode )
        flags |= ZipGeneralBitFlags.LanguageEncoding;

      if( m_compressionMethod == ZipCompressionMethod.LZMA )
      {
        if( m_usesLZMAEndOfStreamMarker )
          flags |= ZipGeneralBitFlags.EndOfStreamMarker;
      }
      else if( ( m_compressionMethod == ZipCompressionMethod.Deflated ) || ( m_compressionMethod == ZipCompressionMethod.Deflated64 ) )
      {
        int level = ( int )m_compressionLevel;

        if( level >= 8 )
          flags |= ZipGeneralBitFlags.MaxCompLevel;
        else if( level == 1 )
          flags |= ZipGeneralBitFlags.LowestCompLevel;
        else if( ( level == 2 ) || ( level == 3 ) )
          flags |= ZipGeneralBitFlags.LowCompLevel;
      }

      return ( ushort )flags;
    }

    /// <summary>
    /// Builds the extra fields in data.ExtraStream and returns their length: the Zip64 field
    /// (when asked), the AES field, then the item's own fields that availableExtraHeaders (when
    /// given) knows, unknown fields always.
    /// </summary>
    private int PrepareExtraHeaders( TransientData data, ExtraHeaderList availableExtraHeaders, bool central, bool zip64 )
    {
      BinaryWriter writer = data.ExtraWriter;

      data.ExtraStream.SetLength( 0 );

      if( zip64 )
        this.WriteExtraHeader( writer, new Zip64ExtraHeader(), central );

      this.WriteExtraHeader( writer, new AesExtraHeader(), central );

      foreach( ExtraHeader header in m_extraHeaders )
      {
        if( ( header is UnknownExtraHeader ) || ( availableExtraHeaders == null ) || ( availableExtraHeaders.Find( header.Signature ) != null ) )
          this.WriteExtraHeader( writer, header, central );
      }

      writer.Flush();

      if( data.ExtraStream.Length > 0xFFFF )
        throw new InvalidOperationException( "The extra fields are longer than a zip header can hold." );

      return ( int )data.ExtraStream.Length;
    }

    private void WriteExtraHeader( BinaryWriter writer, ExtraHeader header, bool central )
    {
      Stream stream = writer.BaseStream;
      long start = stream.Position;

      writer.Write( header.Signature );
      writer.Write( ( ushort )0 );
      header.Write( this, writer, central );
      writer.Flush();

      long length = stream.Position - start - 4;

      if( length == 0 )
      {
        stream.SetLength( start );
        return;
      }

      stream.Position = start + 2;
      writer.Write( checked( ( ushort )length ) );
      writer.Flush();
      stream.Position = stream.Length;
    }

    #endregion

    #region Reading

    /// <summary>
    /// Reads a central header at the stream's position and returns its length.
    /// </summary>
    public int ReadCentralHeader( Stream stream )
    {
      BinaryReader reader = new BinaryReader( stream );

      if( reader.ReadUInt32() != CentralHeaderSignature )
        throw new InvalidDataException( "A central header was expected." );

      reader.ReadUInt16(); // version made by
      reader.ReadUInt16(); // version needed to extract

      ushort flags = reader.ReadUInt16();
      ushort method = reader.ReadUInt16();
      ushort time = reader.ReadUInt16();
      ushort date = reader.ReadUInt16();
      uint crc32 = reader.ReadUInt32();
      uint compressedSize = reader.ReadUInt32();
      uint uncompressedSize = reader.ReadUInt32();
      int nameLength = reader.ReadUInt16();
      int extraLength = reader.ReadUInt16();
      int commentLength = reader.ReadUInt16();

      m_localHeaderDisk = reader.ReadUInt16();
      reader.ReadUInt16(); // internal file attributes

      uint attributes = reader.ReadUInt32();

      m_localHeaderOffset = reader.ReadUInt32();

      byte[] name = ReadBytes( reader, nameLength );
      byte[] extra = ReadBytes( reader, extraLength );

      m_rawComment = ReadBytes( reader, commentLength );
      m_crc32 = crc32;
      m_compressedSize = compressedSize;
      m_uncompressedSize = uncompressedSize;

      this.ReadCommon( flags, method, time, date, name, extra, true );

      m_fileAttributes = ( FileAttributes )( attributes & 0x37 );

      if( m_isFolder )
        m_fileAttributes |= FileAttributes.Directory;

      if( m_fileAttributes == 0 )
        m_fileAttributes = FileAttributes.Normal;

      return 46 + nameLength + extraLength + commentLength;
    }

    /// <summary>
    /// Reads a local header at the stream's position and returns its length. The CRC and sizes are
    /// taken only when no data descriptor follows the data; ReadDescriptorHeader reads them then.
    /// </summary>
    public int ReadLocalHeader( Stream stream )
    {
      BinaryReader reader = new BinaryReader( stream );

      if( reader.ReadUInt32() != LocalHeaderSignature )
        throw new InvalidDataException( "A local header was expected." );

      reader.ReadUInt16(); // version needed to extract

      ushort flags = reader.ReadUInt16();
      ushort method = reader.ReadUInt16();
      ushort time = reader.ReadUInt16();
      ushort date = reader.ReadUInt16();
      uint crc32 = reader.ReadUInt32();
      uint compressedSize = reader.ReadUInt32();
      uint uncompressedSize = reader.ReadUInt32();
      int nameLength = reader.ReadUInt16();
      int extraLength = reader.ReadUInt16();
      byte[] name = ReadBytes( reader, nameLength );
      byte[] extra = ReadBytes( reader, extraLength );

      if( ( flags & ( ushort )ZipGeneralBitFlags.DescriptorHeader ) == 0 )
      {
        m_crc32 = crc32;
        m_compressedSize = compressedSize;
        m_uncompressedSize = uncompressedSize;
      }

      if( m_rawComment == null )
        m_rawComment = new byte[ 0 ];

      this.ReadCommon( flags, method, time, date, name, extra, false );

      return 30 + nameLength + extraLength;
    }

    /// <summary>
    /// Reads the data descriptor that follows an entry's data (its signature is optional) and
    /// returns its length.
    /// </summary>
    public int ReadDescriptorHeader( Stream stream )
    {
      BinaryReader reader = new BinaryReader( stream );
      int length = 0;
      uint value = reader.ReadUInt32();

      if( value == DescriptorHeaderSignature )
      {
        value = reader.ReadUInt32();
        length = 4;
      }

      m_crc32 = value;

      if( m_hasZip64ExtraHeader )
      {
        m_compressedSize = reader.ReadUInt64();
        m_uncompressedSize = reader.ReadUInt64();
        return length + 20;
      }

      m_compressedSize = reader.ReadUInt32();
      m_uncompressedSize = reader.ReadUInt32();

      return length + 12;
    }

    private void ReadCommon( ushort flags, ushort method, ushort time, ushort date, byte[] name, byte[] extra, bool central )
    {
      ZipGeneralBitFlags bits = ( ZipGeneralBitFlags )flags;

      m_encrypted = ( bits & ZipGeneralBitFlags.Encrypted ) != 0;
      m_encryptionMethod = EncryptionMethod.Compatible;
      m_hasDescriptorHeader = ( bits & ZipGeneralBitFlags.DescriptorHeader ) != 0;
      m_languageEncoding = ( bits & ZipGeneralBitFlags.LanguageEncoding ) != 0;
      m_compressionMethod = ( ZipCompressionMethod )method;
      m_usesLZMAEndOfStreamMarker = ( m_compressionMethod == ZipCompressionMethod.LZMA ) && ( ( bits & ZipGeneralBitFlags.EndOfStreamMarker ) != 0 );
      m_compressionLevel = CompressionLevel.Normal;

      if( ( m_compressionMethod == ZipCompressionMethod.Deflated ) || ( m_compressionMethod == ZipCompressionMethod.Deflated64 ) )
      {
        switch( bits & ZipGeneralBitFlags.CompLevelMask )
        {
          case ZipGeneralBitFlags.MaxCompLevel:
            m_compressionLevel = ( CompressionLevel )9;
            break;
          case ZipGeneralBitFlags.LowCompLevel:
            m_compressionLevel = ( CompressionLevel )3;
            break;
          case ZipGeneralBitFlags.LowestCompLevel:
            m_compressionLevel = ( CompressionLevel )1;
            break;
        }
      }

      m_originalEncryptionKey = time;
      m_lastModifiedDateTime = Dates.FromDosDateTime( time, date );
      m_creationDateTime = m_lastModifiedDateTime;
      m_lastAccessedDateTime = m_lastModifiedDateTime;
      m_hasCreationDateTime = false;
      m_hasLastAccessDateTime = false;

      Encoding encoding = this.GetTextEncoding( m_languageEncoding );

      m_rawName = name;
      this.FullName = encoding.GetString( name );
      m_fileComment = encoding.GetString( m_rawComment );

      int position = 0;

      while( position + 4 <= extra.Length )
      {
        ushort signature = ( ushort )( extra[ position ] | ( extra[ position + 1 ] << 8 ) );
        int size = Math.Min( extra[ position + 2 ] | ( extra[ position + 3 ] << 8 ), extra.Length - position - 4 );
        ExtraHeader header = ExtraHeader.Create( signature );

        header.Read( this, extra, position + 4, size, central );

        if( !( header is Zip64ExtraHeader ) && !( header is AesExtraHeader ) && ( m_extraHeaders.Find( signature ) == null ) )
          m_extraHeaders.Add( header );

        position += 4 + size;
      }

      m_isFolder = this.FullName.EndsWith( "/" ) || this.FullName.EndsWith( "\\" );
    }

    private static byte[] ReadBytes( BinaryReader reader, int count )
    {
      byte[] bytes = reader.ReadBytes( count );

      if( bytes.Length != count )
        throw new EndOfStreamException();

      return bytes;
    }

    #endregion

    #region Text

    private Encoding GetTextEncoding( bool unicode )
    {
      if( unicode )
        return Encoding.UTF8;

      int codePage = m_useLocalMachineOEMCodePageForFilenames ? CultureInfo.CurrentCulture.TextInfo.OEMCodePage : 437;

      if( m_unknownCharacterFallbackConversion == 0 )
        return Encoding.GetEncoding( codePage );

      string replacement = ( ( char )m_unknownCharacterFallbackConversion ).ToString();

      return Encoding.GetEncoding( codePage, new EncoderReplacementFallback( replacement ), new DecoderReplacementFallback( replacement ) );
    }

    private static bool IsAscii( string value )
    {
      foreach( char c in value )
      {
        if( c > 0x7F )
          return false;
      }

      return true;
    }

    internal static uint Crc32Of( byte[] bytes )
    {
      return ChecksumStream.CalculateCrc32( bytes, 0, bytes.Length, 0 );
    }

    #endregion

    /// <summary>
    /// The buffers one header write needs, reused from one header to the next.
    /// </summary>
    internal class TransientData
    {
      public TransientData()
      {
        m_extraStream = new MemoryStream();
        m_extraWriter = new BinaryWriter( m_extraStream );
      }

      public MemoryStream ExtraStream
      {
        get { return m_extraStream; }
      }

      public BinaryWriter ExtraWriter
      {
        get { return m_extraWriter; }
      }

      private MemoryStream m_extraStream;
      private BinaryWriter m_extraWriter;
    }

    #region Fields

    private ulong m_compressedSize;
    private ulong m_uncompressedSize;
    private uint m_crc32;
    private ZipCompressionMethod m_compressionMethod = ZipCompressionMethod.Stored;
    private CompressionLevel m_compressionLevel = CompressionLevel.Normal;
    private DateTime m_lastModifiedDateTime = DateTime.MinValue;
    private DateTime m_creationDateTime = DateTime.MinValue;
    private DateTime m_lastAccessedDateTime = DateTime.MinValue;
    private bool m_hasCreationDateTime;
    private bool m_hasLastAccessDateTime;
    private bool m_encrypted;
    private EncryptionMethod m_encryptionMethod = EncryptionMethod.Compatible;
    private int m_encryptionStrength = 128;
    private long m_originalEncryptionKey;
    private FileAttributes m_fileAttributes;
    private string m_fileComment = string.Empty;
    private bool m_hasDescriptorHeader;
    private bool m_hasZip64ExtraHeader;
    private bool m_isFolder;
    private bool m_languageEncoding;
    private bool m_unicodeOnNonASCIIOnly;
    private bool m_useLocalMachineOEMCodePageForFilenames;
    private byte m_unknownCharacterFallbackConversion;
    private bool m_useUnsafeCompressionMethodVersions;
    private bool m_usesLZMAEndOfStreamMarker;
    private uint m_localHeaderDisk;
    private ulong m_localHeaderOffset;
    private byte[] m_rawName = new byte[ 0 ];
    private byte[] m_rawComment = new byte[ 0 ];
    private ExtraHeaderList m_extraHeaders = new ExtraHeaderList();

    #endregion
  }
}
