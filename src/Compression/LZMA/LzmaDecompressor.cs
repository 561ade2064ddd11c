using System;
using System.IO;
using SharpCompress.Compressors.LZMA;
using Xceed.Utils.Streams;

namespace Xceed.Compression.LZMA
{
  /// <summary>
  /// LZMA through the SharpCompress decoder; the header is read here. Sizes of -1 mean unknown:
  /// the data then ends at its end-of-stream marker.
  /// </summary>
  internal class LzmaDecompressor : Decompressor
  {
    #region Fields

    private long m_compressedSize;
    private long m_uncompressedSize;
    private LZMAHeaderType m_headerType;

    #endregion

    #region Constructors

    public LzmaDecompressor( long compressedSize, long uncompressedSize, LZMAHeaderType headerType )
    {
      m_compressedSize = compressedSize;
      m_uncompressedSize = uncompressedSize;
      m_headerType = headerType;
    }

    #endregion

    #region Methods

    internal override Stream CreateStream( Stream input )
    {
      byte[] properties;
      long outputSize = m_uncompressedSize;
      int headerLength;

      if( m_headerType == LZMAHeaderType.Zip )
      {
        byte[] header = ReadHeader( input, 4 );

        properties = ReadHeader( input, header[ 2 ] | ( header[ 3 ] << 8 ) );
        headerLength = 4 + properties.Length;
      }
      else
      {
        byte[] header = ReadHeader( input, 13 );

        properties = new byte[ 5 ];
        Array.Copy( header, properties, 5 );
        headerLength = 13;

        if( outputSize < 0 )
          outputSize = BitConverter.ToInt64( header, 5 );
      }

      long inputSize = ( m_compressedSize < 0 ) ? -1 : m_compressedSize - headerLength;

      try
      {
        // Given an output size, the package decoder refuses an end marker after the data, which
        // zip entries may have; so it decodes as if no size were known, and the output is cut
        // here.
        Stream stream = new LzmaStream( properties, input, inputSize, -1 );

        return ( outputSize < 0 ) ? stream : new SizedStream( stream, outputSize );
      }
      catch( Exception exception )
      {
        throw new CompressionException( "The LZMA properties are not valid.", exception );
      }
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// Ends the data read once the given number of bytes has been read.
    /// </summary>
    private sealed class SizedStream : PassThroughStream
    {
      private long m_remaining;

      public SizedStream( Stream innerStream, long size )
        : base( innerStream, true )
      {
        m_remaining = size;
      }

      public override int Read( byte[] buffer, int offset, int count )
      {
        int read = ( m_remaining == 0 ) ? 0 : base.Read( buffer, offset, ( int )Math.Min( count, m_remaining ) );

        m_remaining -= read;
        return read;
      }
    }

    #endregion
  }
}
