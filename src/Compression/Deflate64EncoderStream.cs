using System;
using System.IO;

namespace Xceed.Compression
{
  /// <summary>
  /// Deflate64 encoder: LZ77 over a 64 KB window, coded with the fixed Huffman codes. Deflate64
  /// differs from deflate in its window, reached by distance codes 30 and 31, and in length code
  /// 285, which means 3 plus 16 extra bits (lengths up to 65538). Closing it ends the data; the
  /// output stream stays open.
  /// </summary>
  internal class Deflate64EncoderStream : Stream
  {
    #region Constants

    private const int WindowSize = 65536;
    private const int MinMatch = 3;
    private const int MaxMatch = 65538;
    /// <summary>
    /// The buffer holds four windows, 262144 bytes. It is coded when full, then slid down to keep
    /// the last window and the uncoded tail.
    /// </summary>
    private const int BufferSize = 4 * WindowSize;
    /// <summary>
    /// A 15-bit hash of three bytes gives 32768 chain heads.
    /// </summary>
    private const int HashMask = ( 1 << 15 ) - 1;
    private const int EndOfBlock = 256;

    #endregion

    #region Fields

    // Index 28 is code 285.
    private static readonly int[] mg_lengthBase = new int[ 29 ];
    private static readonly int[] mg_lengthExtra = new int[ 29 ];
    private static readonly int[] mg_distanceBase = new int[ 32 ];
    private static readonly int[] mg_distanceExtra = new int[ 32 ];

    private Stream m_output;
    private int m_maxChain;
    private byte[] m_window = new byte[ BufferSize ];
    private int m_length;
    private int m_position;
    private int[] m_head = new int[ HashMask + 1 ];
    private int[] m_previous = new int[ BufferSize ];
    private ulong m_bits;
    private int m_bitCount;
    private byte[] m_pending = new byte[ 8192 ];
    private int m_pendingCount;
    private bool m_closed;

    #endregion

    #region Constructors

    static Deflate64EncoderStream()
    {
      mg_lengthBase[ 0 ] = 3;
      mg_distanceBase[ 0 ] = 1;

      for( int i = 1; i < 28; i++ )
      {
        // Codes 1 to 7 have no extra bits; from code 8 the extra bits rise by one every four
        // codes. Index 27 has base 227 and 5 bits, covering 227 to 257.
        mg_lengthExtra[ i ] = ( i < 8 ) ? 0 : ( i - 4 ) / 4;
        mg_lengthBase[ i ] = mg_lengthBase[ i - 1 ] + ( 1 << mg_lengthExtra[ i - 1 ] );
      }

      // 3 plus 16 bits covers 3 to 65538.
      mg_lengthBase[ 28 ] = 3;
      mg_lengthExtra[ 28 ] = 16;

      for( int i = 1; i < 32; i++ )
      {
        // Codes 30 and 31 have base 32769 and 49153 with 14 bits each. The largest distance, 49153
        // + 16383, is exactly 65536.
        mg_distanceExtra[ i ] = ( i < 4 ) ? 0 : ( i - 2 ) / 2;
        mg_distanceBase[ i ] = mg_distanceBase[ i - 1 ] + ( 1 << mg_distanceExtra[ i - 1 ] );
      }
    }

    /// <summary>
    /// Level 0 writes literals only; each level above doubles the number of earlier positions
    /// tried for a match.
    /// </summary>
    public Deflate64EncoderStream( Stream output, int level )
    {
      m_output = output;
      // Level 1 tries 8 positions, level 6 tries 256, and level 9 or above tries 2048.
      m_maxChain = ( level <= 0 ) ? 0 : 1 << ( Math.Min( level, 9 ) + 2 );

      for( int i = 0; i < m_head.Length; i++ )
        m_head[ i ] = -1;
    }

    #endregion

    #region Properties

    public override bool CanRead
    {
      get
      {
        return false;
      }
    }

    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return !m_closed;
      }
    }

    public override long Length
    {
      get
      {
        throw new NotSupportedException();
      }
    }

    public override long Position
    {
      get
      {
        throw new NotSupportedException();
      }
      set
      {
        throw new NotSupportedException();
      }
    }

    #endregion

    #region Methods

    public override void Write( byte[] buffer, int offset, int count )
    {
      while( count > 0 )
      {
        int copied = Math.Min( count, BufferSize - m_length );

        Buffer.BlockCopy( buffer, offset, m_window, m_length, copied );
        m_length += copied;
        offset += copied;
        count -= copied;

        if( m_length == BufferSize )
        {
          // Every position coded here still sees a full match length of data ahead.
          this.EncodeBlock( m_length - MaxMatch, false );
          // Each fill ends one fixed-code block, and the next block still matches back into the
          // kept window.
          this.Slide();
        }
      }
    }

    private void EncodeBlock( int limit, bool final )
    {
      // The header bits go least significant first: BFINAL, then BTYPE 01 for fixed codes.
      this.WriteBits( final ? 3u : 2u, 3 );

      while( m_position < limit )
      {
        int bestLength = 0;
        int bestDistance = 0;
        // Near the end of the held data, a match cannot run past m_length.
        int maxLength = Math.Min( MaxMatch, m_length - m_position );
        // With fewer than three bytes left, Hash would read past the data, so a literal is
        // written.
        int candidate = ( maxLength >= MinMatch ) ? m_head[ this.Hash( m_position ) ] : -1;

        for( int chain = m_maxChain; ( candidate >= 0 ) && ( m_position - candidate <= WindowSize ) && ( chain > 0 ); chain-- )
        {
          int length = 0;

          while( ( length < maxLength ) && ( m_window[ candidate + length ] == m_window[ m_position + length ] ) )
            length++;

          if( length > bestLength )
          {
            bestLength = length;
            bestDistance = m_position - candidate;

            if( length == maxLength )
              break;
          }

          candidate = m_previous[ candidate ];
        }

        if( bestLength >= MinMatch )
        {
          this.WriteMatch( bestLength, bestDistance );
        }
        else
        {
          bestLength = 1;
          this.WriteSymbol( m_window[ m_position ] );
        }

        // Every position a match covers enters the chains, so later matches may start inside it.
        for( int end = m_position + bestLength; m_position < end; m_position++ )
        {
          if( m_position + MinMatch <= m_length )
          {
            int hash = this.Hash( m_position );

            m_previous[ m_position ] = m_head[ hash ];
            m_head[ hash ] = m_position;
          }
        }
      }

      this.WriteSymbol( EndOfBlock );
    }

    private int Hash( int position )
    {
      return ( ( m_window[ position ] << 10 ) ^ ( m_window[ position + 1 ] << 5 ) ^ m_window[ position + 2 ] ) & HashMask;
    }

    /// <summary>
    /// Keeps the last WindowSize bytes before the current position and drops older ones.
    /// </summary>
    private void Slide()
    {
      // The position is at least 196606 here, so the shift is positive. Older bytes lie beyond any
      // distance.
      int shift = m_position - WindowSize;

      Buffer.BlockCopy( m_window, shift, m_window, 0, m_length - shift );
      m_length -= shift;
      m_position -= shift;

      for( int i = 0; i < m_head.Length; i++ )
        m_head[ i ] = ( m_head[ i ] >= shift ) ? m_head[ i ] - shift : -1;

      for( int i = 0; i < m_length; i++ )
        m_previous[ i ] = ( m_previous[ i + shift ] >= shift ) ? m_previous[ i + shift ] - shift : -1;
    }

    private void WriteMatch( int length, int distance )
    {
      // Lengths from 258 take code 285; the shorter ones take the deflate codes.
      int code = 28;

      // Length 300 takes code 28 with 297 in 16 bits. Length 10 takes code 7, which is symbol 264
      // with no extra bits.
      if( length < 258 )
      {
        code = 27;
        while( mg_lengthBase[ code ] > length )
          code--;
      }

      this.WriteSymbol( 257 + code );
      this.WriteBits( ( uint )( length - mg_lengthBase[ code ] ), mg_lengthExtra[ code ] );

      code = 31;
      while( mg_distanceBase[ code ] > distance )
        code--;

      // Distance codes are fixed 5-bit codes, sent most significant bit first like the Huffman
      // codes.
      this.WriteHuffman( code, 5 );
      this.WriteBits( ( uint )( distance - mg_distanceBase[ code ] ), mg_distanceExtra[ code ] );
    }

    /// <summary>
    /// Writes a literal/length symbol with the fixed code of RFC 1951 3.2.6.
    /// </summary>
    private void WriteSymbol( int symbol )
    {
      if( symbol < 144 )
        this.WriteHuffman( 0x30 + symbol, 8 );
      else if( symbol < 256 )
        this.WriteHuffman( 0x190 + symbol - 144, 9 );
      else if( symbol < 280 )
        this.WriteHuffman( symbol - 256, 7 );
      else
        this.WriteHuffman( 0xC0 + symbol - 280, 8 );
    }

    /// <summary>
    /// Huffman codes go most significant bit first, unlike the other fields.
    /// </summary>
    private void WriteHuffman( int code, int length )
    {
      uint reversed = 0;

      for( int i = 0; i < length; i++ )
        reversed |= ( uint )( ( code >> i ) & 1 ) << ( length - 1 - i );

      this.WriteBits( reversed, length );
    }

    private void WriteBits( uint value, int count )
    {
      // At most 7 bits are left over, plus up to 16, so the value fits in a ulong.
      m_bits |= ( ulong )value << m_bitCount;
      m_bitCount += count;

      while( m_bitCount >= 8 )
      {
        if( m_pendingCount == m_pending.Length )
          this.WritePending();

        m_pending[ m_pendingCount++ ] = ( byte )m_bits;
        m_bits >>= 8;
        m_bitCount -= 8;
      }
    }

    private void WritePending()
    {
      m_output.Write( m_pending, 0, m_pendingCount );
      m_pendingCount = 0;
    }

    public override void Flush()
    {
      // Only whole bytes go out. Up to 7 bits wait in m_bits until Close.
      this.WritePending();
      m_output.Flush();
    }

    public override int Read( byte[] buffer, int offset, int count )
    {
      throw new NotSupportedException();
    }

    public override long Seek( long offset, SeekOrigin origin )
    {
      throw new NotSupportedException();
    }

    public override void SetLength( long value )
    {
      throw new NotSupportedException();
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && !m_closed )
      {
        m_closed = true;
        // Everything left is coded as the final block.
        this.EncodeBlock( m_length, true );
        // Pads the last byte.
        this.WriteBits( 0, 7 );
        // The output stream stays open.
        this.WritePending();
      }

      base.Dispose( disposing );
    }

    #endregion
  }
}
