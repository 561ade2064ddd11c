using System;
using System.IO;
using Xceed.Utils.Streams;

namespace Xceed.Compression
{
  /// <summary>
  /// Compresses what is written to it into the inner stream, or decompresses what it reads from
  /// the inner stream. Closing it ends the compressed data and closes the inner stream.
  /// </summary>
  public class CompressedStream : Stream
  {
    #region Constants

    /// <summary>
    /// A method value at or above this offset selects the unsafe implementation, for example 1000
    /// plus Deflated.
    /// </summary>
    private const int UnsafeMethodOffset = 1000;

    #endregion

    #region Fields

    private Stream m_innerStream;
    private CompressionMethod m_method;
    private CompressionLevel m_level;
    private bool m_useUnsafe;
    private Compressor m_compressor;
    private Decompressor m_decompressor;
    private ManagedPPMdCompressor m_ppmdCompressor;
    private Stream m_codecStream;
    private bool m_reading;
    private bool m_writing;
    private bool m_enforceFormatIntegrity = true;

    #endregion

    #region Constructors

    /// <summary>
    /// Reads when the inner stream can only be read, writes when it can only be written;
    /// otherwise the first Read or Write sets the direction, and a stream closed before either
    /// ends empty compressed data when the inner stream is at its end. A method plus 1000 selects
    /// the unsafe implementation.
    /// </summary>
    public CompressedStream( Stream innerStream, CompressionMethod method, CompressionLevel level )
      : this( innerStream )
    {
      // The flag only changes Deflated; every other method ignores it.
      if( ( int )method >= UnsafeMethodOffset )
      {
        m_useUnsafe = true;
        method -= UnsafeMethodOffset;
      }

      // The check runs on the method after the offset is removed.
      if( !Enum.IsDefined( typeof( CompressionMethod ), method ) )
        throw new ArgumentException( "The compression method is not supported.", "method" );

      m_method = method;
      m_level = level;

      // An inner stream that can both read and write leaves the direction to the first Read, Write
      // or Close.
      if( !innerStream.CanWrite )
        this.StartReading();
      else if( !innerStream.CanRead )
        this.StartWriting();
    }

    /// <summary>
    /// A given compressor always means writing; m_method keeps its default and is not used.
    /// </summary>
    public CompressedStream( Stream innerStream, Compressor compressor )
      : this( innerStream )
    {
      if( compressor == null )
        throw new ArgumentNullException( "compressor" );

      m_compressor = compressor;
      this.StartWriting();
    }

    public CompressedStream( Stream innerStream, Decompressor decompressor )
      : this( innerStream )
    {
      if( decompressor == null )
        throw new ArgumentNullException( "decompressor" );

      m_decompressor = decompressor;
      this.StartReading();
    }

    private CompressedStream( Stream innerStream )
    {
      if( innerStream == null )
        throw new ArgumentNullException( "innerStream" );

      m_innerStream = innerStream;
    }

    #endregion

    #region Properties

    public override bool CanRead
    {
      get
      {
        // Once writing has started, the stream no longer reports that it can read.
        return !m_writing && m_innerStream.CanRead;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return !m_reading && m_innerStream.CanWrite;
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
        throw new NotSupportedException( "Cannot return the length of a CompressedStream." );
      }
    }

    public override long Position
    {
      get
      {
        throw new NotSupportedException( "Cannot return the position of a CompressedStream." );
      }
      set
      {
        throw new NotSupportedException( "Cannot seek in a CompressedStream." );
      }
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Returns false when the data will be stored as is: the method is then Stored and the level
    /// NoCompression.
    /// </summary>
    public static bool WillUseCompression( ref CompressionMethod method, ref CompressionLevel level )
    {
      // The offset alone, 1000, is Stored with the unsafe flag, so it also stores the data as is.
      if( ( method == CompressionMethod.Stored ) || ( ( int )method == UnsafeMethodOffset ) || ( level == CompressionLevel.NoCompression ) )
      {
        method = CompressionMethod.Stored;
        level = CompressionLevel.NoCompression;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Writes the zip PPMd header: order - 1 in bits 0-3, memory in MB - 1 in bits 4-11 and the
    /// restore method (0, restart) in bits 12-15.
    /// </summary>
    internal static ManagedPPMdCompressor SetupPPMdCompression( Stream output, CompressionLevel level )
    {
      // Level 6 gives order 6 and 16 MB: 5 | (15 << 4) = 245, so the header is { 0xF5, 0x00 }.
      // Levels 0 and 1 both give order 2.
      int order = Math.Max( 2, ( int )level );
      int memory = ( ( int )level <= 3 ) ? 4 : 16;
      int value = ( order - 1 ) | ( ( memory - 1 ) << 4 );
      byte[] header = new byte[] { ( byte )value, ( byte )( value >> 8 ) };

      // A copy is written: an encryption stream under this one may encrypt the buffer in place.
      output.Write( ( byte[] )header.Clone(), 0, 2 );
      return new ManagedPPMdCompressor( header );
    }

    internal static ManagedPPMdDecompressor SetupPPMdDecompression( Stream input )
    {
      return new ManagedPPMdDecompressor( Decompressor.ReadHeader( input, 2 ) );
    }

    private static Compressor CreateCompressor( CompressionMethod method, CompressionLevel level, bool useUnsafe )
    {
      switch( method )
      {
        case CompressionMethod.Deflated:
          return useUnsafe ? new ManagedDeflateCompressorUnsafe( level ) : new ManagedDeflateCompressor( ( int )level );
        case CompressionMethod.Deflated64:
          return new ManagedDeflate64Compressor( ( int )level );
        case CompressionMethod.BZip2:
          return new ManagedBZip2Compressor( ( int )level, '\0' );
        case CompressionMethod.BWT:
          return new ManagedBZip2Compressor( ( int )level, '\u0001' );
        default:
          // Every method not listed above gets LZMA. StartWriting never passes Stored or PPMd
          // here.
          return CompressorFactory.CreateLzmaCompressor( level );
      }
    }

    private static Decompressor CreateDecompressor( CompressionMethod method, bool useUnsafe )
    {
      switch( method )
      {
        case CompressionMethod.Deflated:
          return useUnsafe ? new ManagedDeflateDecompressorUnsafe( -1L, -1L ) : new ManagedDeflateDecompressor( false, true );
        case CompressionMethod.Deflated64:
          return new ManagedDeflate64Decompressor( false, true );
        case CompressionMethod.BZip2:
          return new ManagedBZip2Decompressor( '\0' );
        case CompressionMethod.BWT:
          return new ManagedBZip2Decompressor( '\u0001' );
        default:
          return DecompressorFactory.CreateLzmaDecompressor();
      }
    }

    #endregion

    #region Methods

    private void StartReading()
    {
      // Set first, so CanWrite turns false and a later Read does not start over.
      m_reading = true;
      // The decoders get a transient view, so the inner stream is closed once, by this stream.
      Stream input = new TransientStream( m_innerStream );

      if( m_decompressor == null )
      {
        if( m_method == CompressionMethod.Stored )
          m_codecStream = input;
        else if( m_method == CompressionMethod.PPMd )
          m_codecStream = SetupPPMdDecompression( input ).CreateStream( input );
        else
          m_decompressor = CreateDecompressor( m_method, m_useUnsafe );
      }

      if( m_decompressor != null )
      {
        // Stored and PPMd keep the default of true.
        m_enforceFormatIntegrity = m_decompressor.EnforceFormatIntegrity;
        m_codecStream = m_decompressor.CreateDecoder( input );
      }
    }

    private void StartWriting()
    {
      m_writing = true;
      Stream output = new TransientStream( m_innerStream );

      if( m_compressor == null )
      {
        if( m_method == CompressionMethod.Stored )
          m_codecStream = output;
        else if( m_method == CompressionMethod.PPMd )
          m_ppmdCompressor = SetupPPMdCompression( output, m_level );
        else
          m_compressor = CreateCompressor( m_method, m_level, m_useUnsafe );
      }

      if( m_compressor != null )
        m_codecStream = m_compressor.CreateStream( output );
    }

    public override int Read( byte[] buffer, int offset, int count )
    {
      if( m_writing )
        throw new NotSupportedException( "Cannot read from a CompressedStream that is writing." );

      if( !m_reading )
        this.StartReading();

      return Decompressor.Read( m_codecStream, buffer, offset, count, m_enforceFormatIntegrity );
    }

    public override void Write( byte[] buffer, int offset, int count )
    {
      if( m_reading )
        throw new NotSupportedException( "Cannot write to a CompressedStream that is reading." );

      if( !m_writing )
        this.StartWriting();

      if( m_ppmdCompressor != null )
        m_ppmdCompressor.Compress( buffer, offset, count, false, m_innerStream );
      else
        m_codecStream.Write( buffer, offset, count );
    }

    public override void Flush()
    {
      // Only the inner stream is flushed; the codec stream is not.
      m_innerStream.Flush();
    }

    public override long Seek( long offset, SeekOrigin origin )
    {
      throw new NotSupportedException( "Cannot seek in a CompressedStream." );
    }

    public override void SetLength( long value )
    {
      throw new NotSupportedException( "Cannot set the length of a CompressedStream." );
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && ( m_innerStream != null ) )
      {
        Stream innerStream = m_innerStream;

        try
        {
          // When no direction was chosen and the inner stream is at its end, empty compressed data
          // is written. Otherwise nothing is written.
          if( !m_reading && !m_writing && innerStream.CanSeek && ( innerStream.Position == innerStream.Length ) )
            this.StartWriting();

          // Ends the compressed data before the inner stream is closed.
          if( m_ppmdCompressor != null )
            m_ppmdCompressor.Compress( new byte[ 0 ], 0, 0, true, innerStream );
          else if( m_codecStream != null )
            m_codecStream.Close();
        }
        finally
        {
          // Cleared before Close, so a second Dispose skips this block even when ending the data
          // threw.
          m_innerStream = null;
          innerStream.Close();
        }
      }

      base.Dispose( disposing );
    }

    #endregion
  }
}
