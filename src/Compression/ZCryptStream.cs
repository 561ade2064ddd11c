using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Force.Crc32;

namespace Xceed.Compression
{
  /// <summary>
  /// The traditional zip encryption (APPNOTE 6.1). The data is preceded by a 12-byte encryption
  /// header whose last byte is the high byte of the 16-bit check value: the top of the CRC-32, or
  /// the DOS time of entries with a data descriptor.
  /// </summary>
  public class ZCryptStream : Stream
  {
    #region Constants

    private const int HeaderLength = 12;

    #endregion

    #region Fields

    // CRC-32 of one byte, without the usual inversions: the key update needs the bare step.
    private static readonly uint[] mg_crcTable = new uint[ 256 ];

    private Stream m_innerStream;
    private bool m_writing;
    private bool m_closeInnerStream;
    private byte[] m_header;
    /// <summary>
    /// These starting keys are fixed by the format; the password bytes are mixed in next.
    /// </summary>
    private uint m_key0 = 0x12345678;
    private uint m_key1 = 0x23456789;
    private uint m_key2 = 0x34567890;

    #endregion

    #region Constructors

    static ZCryptStream()
    {
      for( int i = 0; i < 256; i++ )
        mg_crcTable[ i ] = ~Crc32Algorithm.Append( 0xFFFFFFFF, new byte[] { ( byte )i } );
    }

    /// <summary>
    /// A null encoding means Encoding.Default. When reading, a header that does not match the
    /// password and check value raises a ZCryptException.
    /// </summary>
    public ZCryptStream( Stream innerStream, string password, Encoding passwordEncoding, long checkValue, bool writing )
      : this( innerStream, password, passwordEncoding, checkValue, writing, true )
    {
    }

    /// <summary>
    /// This overload can leave the inner stream open; the other public one always closes it.
    /// </summary>
    public ZCryptStream( Stream innerStream, string password, Encoding passwordEncoding, ushort checkValue, bool writing, bool closeInnerStream )
      : this( innerStream, password, passwordEncoding, ( long )checkValue, writing, closeInnerStream )
    {
    }

    private ZCryptStream( Stream innerStream, string password, Encoding passwordEncoding, long checkValue, bool writing, bool closeInnerStream )
    {
      if( innerStream == null )
        throw new ArgumentNullException( "innerStream" );

      if( password == null )
        throw new ArgumentNullException( "password" );

      m_innerStream = innerStream;
      m_writing = writing;
      m_closeInnerStream = closeInnerStream;

      // Encoding.Default follows the system code page, so a non-ASCII password may give other
      // bytes on another machine.
      foreach( byte passwordByte in ( passwordEncoding ?? Encoding.Default ).GetBytes( password ) )
        this.UpdateKeys( passwordByte );

      // Only bits 8 to 15 are compared: 0x12345678 gives 0x56. A wrong password passes this check
      // about once in 256 tries.
      byte checkByte = ( byte )( checkValue >> 8 );

      if( writing )
      {
        // Written with the first data, or on Close for empty data.
        m_header = new byte[ HeaderLength ];
        // Only the last byte is fixed; the other eleven are random.
        new RNGCryptoServiceProvider().GetBytes( m_header );
        m_header[ HeaderLength - 1 ] = checkByte;
        // Encrypting the header advances the keys. The data must follow the header in order, as
        // WriteHeader ensures.
        this.Encrypt( m_header, 0, HeaderLength );
      }
      else
      {
        byte[] header = Decompressor.ReadHeader( innerStream, HeaderLength );

        // Decrypting the header advances the keys to where the data starts.
        this.Decrypt( header, 0, HeaderLength );

        if( header[ HeaderLength - 1 ] != checkByte )
          throw new ZCryptException( "The password does not match the encryption header." );
      }
    }

    #endregion

    #region Properties

    public override bool CanRead
    {
      get
      {
        return !m_writing;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return m_writing;
      }
    }

    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }

    public override long Length
    {
      get
      {
        throw new NotSupportedException( "Cannot return the length of a ZCryptStream." );
      }
    }

    public override long Position
    {
      get
      {
        throw new NotSupportedException( "Cannot return the position of a ZCryptStream." );
      }
      set
      {
        throw new NotSupportedException( "Cannot seek in a ZCryptStream." );
      }
    }

    #endregion

    #region Methods

    public override int Read( byte[] buffer, int offset, int count )
    {
      if( m_writing )
        throw new NotSupportedException( "Cannot read from a ZCryptStream open for writing." );

      int read = m_innerStream.Read( buffer, offset, count );

      // Decrypted in place in the caller's buffer, for the bytes actually read.
      this.Decrypt( buffer, offset, read );
      return read;
    }

    public override void Write( byte[] buffer, int offset, int count )
    {
      if( !m_writing )
        throw new NotSupportedException( "Cannot write to a ZCryptStream open for reading." );

      this.WriteHeader();

      // Encrypted in a copy: the caller's buffer stays as it was.
      byte[] encrypted = new byte[ count ];

      Buffer.BlockCopy( buffer, offset, encrypted, 0, count );
      this.Encrypt( encrypted, 0, count );
      m_innerStream.Write( encrypted, 0, count );
    }

    private void WriteHeader()
    {
      if( m_header != null )
      {
        m_innerStream.Write( m_header, 0, HeaderLength );
        m_header = null;
      }
    }

    private void Encrypt( byte[] buffer, int offset, int count )
    {
      for( int i = offset; i < offset + count; i++ )
      {
        byte plain = buffer[ i ];

        buffer[ i ] ^= this.KeyStreamByte();
        // Both directions update the keys with the plain byte.
        this.UpdateKeys( plain );
      }
    }

    private void Decrypt( byte[] buffer, int offset, int count )
    {
      for( int i = offset; i < offset + count; i++ )
      {
        buffer[ i ] ^= this.KeyStreamByte();
        this.UpdateKeys( buffer[ i ] );
      }
    }

    private byte KeyStreamByte()
    {
      // temp is at most 0xFFFF, so the product fits in a uint.
      uint temp = ( m_key2 | 2 ) & 0xFFFF;

      return ( byte )( ( temp * ( temp ^ 1 ) ) >> 8 );
    }

    private void UpdateKeys( byte value )
    {
      m_key0 = mg_crcTable[ ( m_key0 ^ value ) & 0xFF ] ^ ( m_key0 >> 8 );
      // uint arithmetic wraps modulo 2^32.
      m_key1 = ( m_key1 + ( m_key0 & 0xFF ) ) * 134775813 + 1;
      m_key2 = mg_crcTable[ ( m_key2 ^ ( m_key1 >> 24 ) ) & 0xFF ] ^ ( m_key2 >> 8 );
    }

    public override void Flush()
    {
      m_innerStream.Flush();
    }

    public override long Seek( long offset, SeekOrigin origin )
    {
      throw new NotSupportedException( "Cannot seek in a ZCryptStream." );
    }

    public override void SetLength( long value )
    {
      throw new NotSupportedException( "Cannot set the length of a ZCryptStream." );
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && ( m_innerStream != null ) )
      {
        // Empty data still gets its 12-byte header.
        if( m_writing )
          this.WriteHeader();

        if( m_closeInnerStream )
          m_innerStream.Close();

        // Cleared so a second Dispose does nothing.
        m_innerStream = null;
      }

      base.Dispose( disposing );
    }

    #endregion
  }
}
