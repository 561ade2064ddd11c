using System;
using System.IO;

namespace Xceed.Compression
{
  /// <summary>
  /// Decompresses data handed to it in pieces. Each derived class names its decoder through
  /// CreateStream.
  /// </summary>
  public abstract class Decompressor
  {
    #region Fields

    private MemoryStream m_input;
    private bool m_enforceFormatIntegrity = true;

    #endregion

    #region Properties

    /// <summary>
    /// When false, damaged compressed data ends the output instead of raising an exception.
    /// </summary>
    internal bool EnforceFormatIntegrity
    {
      get
      {
        return m_enforceFormatIntegrity;
      }
      set
      {
        m_enforceFormatIntegrity = value;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The input is gathered until endOfData is true and then decompressed whole; earlier calls
    /// return 0 bytes. remaining is always 0.
    /// </summary>
    public int Decompress( byte[] buffer, int offset, int count, ref bool endOfData, out byte[] decompressedBuffer, out int remaining )
    {
      if( m_input == null )
        m_input = new MemoryStream();

      m_input.Write( buffer, offset, count );
      remaining = 0;

      if( !endOfData )
      {
        decompressedBuffer = new byte[ 0 ];
        return 0;
      }

      m_input.Position = 0;

      using( MemoryStream output = new MemoryStream() )
      using( Stream stream = this.CreateDecoder( m_input ) )
      {
        m_input = null;
        Copy( stream, output, m_enforceFormatIntegrity );
        decompressedBuffer = output.ToArray();
      }

      return decompressedBuffer.Length;
    }

    /// <summary>
    /// Returns a stream that decompresses the data read from input.
    /// </summary>
    internal abstract Stream CreateStream( Stream input );

    /// <summary>
    /// CreateStream, whose exceptions on damaged data (some decoders read a header at once) are
    /// turned as Read turns them: a decoder that can't start then gives no data.
    /// </summary>
    internal Stream CreateDecoder( Stream input )
    {
      try
      {
        return this.CreateStream( input );
      }
      catch( Exception exception )
      {
        if( exception is IOException )
          throw;

        if( !m_enforceFormatIntegrity )
          return Stream.Null;

        throw new CompressionException( "The data is not valid compressed data.", exception );
      }
    }

    /// <summary>
    /// Reads from a decoder. The decoders raise many kinds of exceptions on damaged data: all but
    /// I/O errors become a CompressionException, or, when the format integrity is not enforced,
    /// the end of the data.
    /// </summary>
    internal static int Read( Stream stream, byte[] buffer, int offset, int count, bool enforceFormatIntegrity )
    {
      try
      {
        return stream.Read( buffer, offset, count );
      }
      catch( Exception exception )
      {
        if( exception is IOException )
          throw;

        if( !enforceFormatIntegrity )
          return 0;

        throw new CompressionException( "The data is not valid compressed data.", exception );
      }
    }

    /// <summary>
    /// Reads the length bytes of a header that the format puts before the compressed data.
    /// </summary>
    internal static byte[] ReadHeader( Stream input, int length )
    {
      byte[] header = new byte[ length ];
      int filled = 0;

      while( filled < length )
      {
        int read = input.Read( header, filled, length - filled );

        if( read == 0 )
          throw new CompressionException( "The header of the compressed data is incomplete." );

        filled += read;
      }

      return header;
    }

    internal static void Copy( Stream decoder, Stream output, bool enforceFormatIntegrity )
    {
      byte[] copyBuffer = new byte[ 81920 ];
      int read;

      while( ( read = Read( decoder, copyBuffer, 0, copyBuffer.Length, enforceFormatIntegrity ) ) > 0 )
        output.Write( copyBuffer, 0, read );
    }

    #endregion
  }
}
