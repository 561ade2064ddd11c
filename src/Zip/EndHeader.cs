using System;
using System.IO;

namespace Xceed.Zip
{
  /// <summary>
  /// The end of a zip file (APPNOTE 4.3.14 to 4.3.16): the end of central directory record, and the
  /// Zip64 end record and locator when a count, size or offset passes the classic fields. Read
  /// from the end of the file, it also finds the length of any prefix (a self-extractor) written
  /// before the zip data, from where the central directory really starts.
  /// </summary>
  internal class EndHeader
  {
    public const uint EndHeaderSignature = 0x06054b50;
    public const uint Zip64EndHeaderSignature = 0x06064b50;
    public const uint Zip64LocatorSignature = 0x07064b50;

    private const int EndHeaderLength = 22;
    private const int Zip64EndHeaderLength = 56;
    private const int Zip64LocatorLength = 20;

    #region Properties

    /// <summary>
    /// The disk that holds this record.
    /// </summary>
    public uint DiskNumber
    {
      get { return m_diskNumber; }
      set { m_diskNumber = value; }
    }

    /// <summary>
    /// The disk where the central directory starts.
    /// </summary>
    public uint CentralDiskNumber
    {
      get { return m_centralDiskNumber; }
      set { m_centralDiskNumber = value; }
    }

    public ulong CentralHeadersCurrentDisk
    {
      get { return m_centralHeadersCurrentDisk; }
      set { m_centralHeadersCurrentDisk = value; }
    }

    public ulong CentralHeadersTotal
    {
      get { return m_centralHeadersTotal; }
      set { m_centralHeadersTotal = value; }
    }

    public ulong CentralDirectorySize
    {
      get { return m_centralDirectorySize; }
      set { m_centralDirectorySize = value; }
    }

    /// <summary>
    /// Where the central directory starts, on its disk. Once read, it is the true position in the
    /// file, with the prefix counted.
    /// </summary>
    public long CentralDirectoryOffset
    {
      get { return m_centralDirectoryOffset; }
      set { m_centralDirectoryOffset = value; }
    }

    /// <summary>
    /// The bytes that sit before the zip data, which the offsets written in the records leave out.
    /// </summary>
    public long PrefixSize
    {
      get { return m_prefixSize; }
    }

    public byte[] RawComment
    {
      get { return m_rawComment; }
      set { m_rawComment = ( value == null ) ? new byte[ 0 ] : value; }
    }

    #endregion

    #region Reading

    /// <summary>
    /// Finds and reads the end records of the zip data in the stream. Returns null when there is
    /// no end record.
    /// </summary>
    public static EndHeader Read( Stream stream )
    {
      long length = stream.Length;

      if( length < EndHeaderLength )
        return null;

      // The end record is the last thing in the file, followed only by its comment (at most
      // 65535 bytes), so it is looked for backwards over that span.
      int span = ( int )Math.Min( length, EndHeaderLength + 0xFFFF );
      byte[] tail = new byte[ span ];

      stream.Position = length - span;
      ReadFully( stream, tail, span );

      for( int index = span - EndHeaderLength; index >= 0; index-- )
      {
        if( ( ToUInt32( tail, index ) != EndHeaderSignature ) || ( index + EndHeaderLength + ToUInt16( tail, index + 20 ) > span ) )
          continue;

        EndHeader header = new EndHeader();

        header.ReadEndHeader( stream, length - span + index, tail, index );
        return header;
      }

      return null;
    }

    private void ReadEndHeader( Stream stream, long position, byte[] buffer, int index )
    {
      m_diskNumber = ToUInt16( buffer, index + 4 );
      m_centralDiskNumber = ToUInt16( buffer, index + 6 );
      m_centralHeadersCurrentDisk = ToUInt16( buffer, index + 8 );
      m_centralHeadersTotal = ToUInt16( buffer, index + 10 );
      m_centralDirectorySize = ToUInt32( buffer, index + 12 );

      ulong statedOffset = ToUInt32( buffer, index + 16 );
      int commentLength = ToUInt16( buffer, index + 20 );

      m_rawComment = new byte[ commentLength ];
      Array.Copy( buffer, index + EndHeaderLength, m_rawComment, 0, commentLength );

      // The central directory ends where the end records start.
      long centralEnd = position;

      if( position >= Zip64LocatorLength )
      {
        byte[] locator = new byte[ Zip64LocatorLength ];

        stream.Position = position - Zip64LocatorLength;
        ReadFully( stream, locator, Zip64LocatorLength );

        if( ToUInt32( locator, 0 ) == Zip64LocatorSignature )
        {
          long statedZip64Offset = ( long )ToUInt64( locator, 8 );
          long zip64Position = position - Zip64LocatorLength - Zip64EndHeaderLength;
          byte[] record = new byte[ Zip64EndHeaderLength ];

          // The record normally sits just before the locator; when it has extensible data, it is
          // found at its stated offset.
          if( !TryRead( stream, zip64Position, record ) || ( ToUInt32( record, 0 ) != Zip64EndHeaderSignature ) )
          {
            zip64Position = statedZip64Offset;

            if( !TryRead( stream, zip64Position, record ) || ( ToUInt32( record, 0 ) != Zip64EndHeaderSignature ) )
              throw new InvalidDataException( "The Zip64 end of central directory record can't be found." );
          }

          m_diskNumber = ToUInt32( record, 16 );
          m_centralDiskNumber = ToUInt32( record, 20 );
          m_centralHeadersCurrentDisk = ToUInt64( record, 24 );
          m_centralHeadersTotal = ToUInt64( record, 32 );
          m_centralDirectorySize = ToUInt64( record, 40 );
          statedOffset = ToUInt64( record, 48 );
          centralEnd = zip64Position;
        }
      }

      // A central directory that starts on an earlier disk stands at its stated offset there.
      if( m_centralDiskNumber != m_diskNumber )
      {
        m_centralDirectoryOffset = ( long )statedOffset;
        return;
      }

      if( ( ulong )centralEnd < m_centralDirectorySize )
        throw new InvalidDataException( "The central directory size is larger than the file." );

      m_centralDirectoryOffset = centralEnd - ( long )m_centralDirectorySize;

      // A spanned archive's offsets are per disk: only a central directory on the end record's disk
      // can tell a prefix.
      m_prefixSize = m_centralDirectoryOffset - ( long )statedOffset;

      if( m_prefixSize < 0 )
        throw new InvalidDataException( "The central directory offset is past its end." );
    }

    #endregion

    #region Writing

    /// <summary>
    /// Writes the end records at the stream's position: the Zip64 record and locator first when a
    /// value passes the classic fields. The offsets written are positions in the file, a prefix
    /// counted, so the zip data reads where it stands.
    /// </summary>
    public void Write( Stream stream, bool allowZip64 )
    {
      ulong centralOffset = ( ulong )m_centralDirectoryOffset;
      bool zip64 = ( m_centralHeadersTotal >= 0xFFFF ) || ( m_centralHeadersCurrentDisk >= 0xFFFF )
        || ( m_centralDirectorySize >= 0xFFFFFFFF ) || ( centralOffset >= 0xFFFFFFFF )
        || ( m_diskNumber >= 0xFFFF ) || ( m_centralDiskNumber >= 0xFFFF );
      BinaryWriter writer = new BinaryWriter( stream );

      if( zip64 )
      {
        if( !allowZip64 )
          throw new InvalidOperationException( "The zip file needs the Zip64 extensions." );

        ulong zip64Offset = ( ulong )stream.Position;

        writer.Write( Zip64EndHeaderSignature );
        writer.Write( ( ulong )( Zip64EndHeaderLength - 12 ) );
        writer.Write( ( ushort )ZipVersionField.VerZip64 );
        writer.Write( ( ushort )ZipVersionField.VerZip64 );
        writer.Write( m_diskNumber );
        writer.Write( m_centralDiskNumber );
        writer.Write( m_centralHeadersCurrentDisk );
        writer.Write( m_centralHeadersTotal );
        writer.Write( m_centralDirectorySize );
        writer.Write( centralOffset );

        writer.Write( Zip64LocatorSignature );
        writer.Write( m_diskNumber );
        writer.Write( zip64Offset );
        writer.Write( m_diskNumber + 1 );
      }

      writer.Write( EndHeaderSignature );
      writer.Write( ( ushort )Math.Min( m_diskNumber, 0xFFFF ) );
      writer.Write( ( ushort )Math.Min( m_centralDiskNumber, 0xFFFF ) );
      writer.Write( ( ushort )Math.Min( m_centralHeadersCurrentDisk, 0xFFFF ) );
      writer.Write( ( ushort )Math.Min( m_centralHeadersTotal, 0xFFFF ) );
      writer.Write( ItemHeader.SafeUInt32( m_centralDirectorySize ) );
      writer.Write( ItemHeader.SafeUInt32( centralOffset ) );
      writer.Write( checked( ( ushort )m_rawComment.Length ) );
      writer.Write( m_rawComment );
      writer.Flush();
    }

    #endregion

    #region Private Methods

    private static bool TryRead( Stream stream, long position, byte[] buffer )
    {
      if( ( position < 0 ) || ( position + buffer.Length > stream.Length ) )
        return false;

      stream.Position = position;
      ReadFully( stream, buffer, buffer.Length );
      return true;
    }

    internal static void ReadFully( Stream stream, byte[] buffer, int count )
    {
      int offset = 0;

      while( offset < count )
      {
        int read = stream.Read( buffer, offset, count - offset );

        if( read <= 0 )
          throw new EndOfStreamException();

        offset += read;
      }
    }

    private static ushort ToUInt16( byte[] buffer, int index )
    {
      return ( ushort )( buffer[ index ] | ( buffer[ index + 1 ] << 8 ) );
    }

    private static uint ToUInt32( byte[] buffer, int index )
    {
      return BitConverter.ToUInt32( buffer, index );
    }

    private static ulong ToUInt64( byte[] buffer, int index )
    {
      return BitConverter.ToUInt64( buffer, index );
    }

    #endregion

    private uint m_diskNumber;
    private uint m_centralDiskNumber;
    private ulong m_centralHeadersCurrentDisk;
    private ulong m_centralHeadersTotal;
    private ulong m_centralDirectorySize;
    private long m_centralDirectoryOffset;
    private long m_prefixSize;
    private byte[] m_rawComment = new byte[ 0 ];
  }
}
