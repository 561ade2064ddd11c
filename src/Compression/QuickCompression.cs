using System;
using System.IO;
using Xceed.Utils.Exceptions;

namespace Xceed.Compression
{
  // Exposes static methods to compress and decompress byte arrays using supported compression methods.
  public class QuickCompression
  {
    // Offset added to a compression method to request its unsafe implementation.
    private const int UnsafeMethodOffset = 1000;

    public static byte[] Compress( byte[] buffer )
    {
      if( buffer == null )
        throw new ArgumentNullException( "buffer" );

      return Compress( buffer, 0, buffer.Length, CompressionMethod.Deflated, CompressionLevel.Normal );
    }

    public static byte[] Compress( byte[] buffer, CompressionMethod method, CompressionLevel level )
    {
      if( buffer == null )
        throw new ArgumentNullException( "buffer" );

      return Compress( buffer, 0, buffer.Length, method, level );
    }

    /// <summary>
    /// Method values of UnsafeMethodOffset or more select the unsafe implementation of the same
    /// method.
    /// </summary>
    public static byte[] Compress( byte[] buffer, int offset, int count, CompressionMethod method, CompressionLevel level )
    {
      if( buffer == null )
        throw new ArgumentNullException( "buffer" );

      if( offset < 0 )
        ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The offset parameter cannot be less than zero." );

      if( count < 0 )
        ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter cannot be less than zero." );

      // Written as a subtraction so that offset plus count cannot overflow int.
      if( count > buffer.Length - offset )
        ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter exceeds the buffer's remaining length after offset." );

      bool useUnsafe = false;
      if( (int)method >= UnsafeMethodOffset )
      {
        useUnsafe = true;
        // For example 1000 plus the deflated value maps back to deflated with useUnsafe set; only
        // Deflated has an unsafe variant, so for the others the flag is ignored.
        method = (CompressionMethod)( (int)method - UnsafeMethodOffset );
      }

      // The check runs after the offset is removed, so undefined values of either range are
      // rejected.
      if( !Enum.IsDefined( typeof( CompressionMethod ), method ) )
        ThrowException.ThrowArgumentOutOfRangeException( "method", method, "The compression method is not a valid CompressionMethod member." );

      switch( method )
      {
        case CompressionMethod.Deflated:
        {

          Compressor tempDeflate;

          if( useUnsafe )
            tempDeflate = new ManagedDeflateCompressorUnsafe( level );
          else
            tempDeflate = new ManagedDeflateCompressor( (int)level );

          byte[] compressedBuffer;

          int byteCount = tempDeflate.Compress( buffer, offset, count, true, out compressedBuffer );
          // The compressor may return a larger buffer than it filled; it is trimmed so the result
          // length equals the compressed size.
          if( byteCount < compressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ byteCount ];
            Buffer.BlockCopy( compressedBuffer, 0, tempBuffer, 0, byteCount );
            compressedBuffer = tempBuffer;
          }

          return compressedBuffer;
        }

        case CompressionMethod.Deflated64:
        {
          Compressor tempDeflate64 = new ManagedDeflate64Compressor( (int)level );
          byte[] compressedBuffer;
          int byteCount = tempDeflate64.Compress( buffer, offset, count, true, out compressedBuffer );
          if( byteCount < compressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ byteCount ];
            Buffer.BlockCopy( compressedBuffer, 0, tempBuffer, 0, byteCount );
            compressedBuffer = tempBuffer;
          }

          return compressedBuffer;
        }

        case CompressionMethod.BZip2:
        {
          // The second argument tells BZip2 apart from BWT; the same compressor class serves both
          // methods.
          Compressor tempBZip2 = new ManagedBZip2Compressor( (int)level, '\0' );
          byte[] compressedBuffer;
          int byteCount = tempBZip2.Compress( buffer, offset, count, true, out compressedBuffer );
          if( byteCount < compressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ byteCount ];
            Buffer.BlockCopy( compressedBuffer, 0, tempBuffer, 0, byteCount );
            compressedBuffer = tempBuffer;
          }

          return compressedBuffer;
        }

        case CompressionMethod.BWT:
        {
          Compressor tempBWT = new ManagedBZip2Compressor( (int)level, '\u0001' );
          byte[] compressedBuffer;
          int byteCount = tempBWT.Compress( buffer, offset, count, true, out compressedBuffer );
          if( byteCount < compressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ byteCount ];
            Buffer.BlockCopy( compressedBuffer, 0, tempBuffer, 0, byteCount );
            compressedBuffer = tempBuffer;
          }

          return compressedBuffer;
        }

        case CompressionMethod.LZMA:
        {
          Compressor tempLzma = CompressorFactory.CreateLzmaCompressor( level );
          byte[] compressedBuffer;
          int byteCount = tempLzma.Compress( buffer, offset, count, true, out compressedBuffer );
          if( byteCount < compressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ byteCount ];
            Buffer.BlockCopy( compressedBuffer, 0, tempBuffer, 0, byteCount );
            compressedBuffer = tempBuffer;
          }

          return compressedBuffer;
        }

        case CompressionMethod.PPMd:
        {
          using( MemoryStream compressedStream = new MemoryStream() )
          using( ManagedPPMdCompressor tempPpmd = CompressedStream.SetupPPMdCompression( compressedStream, level ) )
          {
            // The compressor writes straight into the memory stream instead of returning a buffer.
            tempPpmd.Compress( buffer, offset, count, true, compressedStream );

            long length = compressedStream.Length;

            // Array.Resize takes an int length, so larger outputs are refused.
            if( length > Int32.MaxValue )
              throw new OverflowException( "compressed size " + length.ToString() + " > int.MaxValue" );

            // GetBuffer returns the internal buffer, which may be longer than Length; the resize
            // trims it to the written bytes.
            byte[] result = compressedStream.GetBuffer();
            System.Array.Resize( ref result, (int)length );

            return result;
          }
        }

        case CompressionMethod.Stored:
        {
          // Stored makes a copy even when the whole buffer is asked for, so the caller never
          // shares the input array.
          byte[] compressedBuffer = new byte[ count ];
          Array.Copy( buffer, offset, compressedBuffer, 0, count );
          return compressedBuffer;
        }
      }

      // Reached only for a defined enum member that has no case above.
      throw new CompressionInternalException( "An attempt was made to use an unsupported compression method." );
    }

    // Decompress an array that was compressed byte DeflateCompression method (inflated).
    public static byte[] Decompress( byte[] buffer )
    {
      if( buffer == null )
        throw new ArgumentNullException( "buffer" );

      return Decompress( buffer, 0, buffer.Length, CompressionMethod.Deflated );
    }

    // Decompress an array using the supplied decompression method.
    public static byte[] Decompress( byte[] buffer, CompressionMethod method )
    {
      if( buffer == null )
        throw new ArgumentNullException( "buffer" );

      return Decompress( buffer, 0, buffer.Length, method );
    }

    // Decompress an array using the supplied buffer offset, count, and decompression method.
    public static byte[] Decompress( byte[] buffer, int offset, int count, CompressionMethod method )
    {
      return Decompress( buffer, offset, count, method, true );
    }

    /// <summary>
    /// enforceFormatIntegrity is passed only to the managed deflate and deflate64 decompressors;
    /// the other methods ignore it.
    /// </summary>
    public static byte[] Decompress( byte[] buffer, int offset, int count, CompressionMethod method, bool enforceFormatIntegrity )
    {
      if( buffer == null )
        throw new ArgumentNullException( "buffer" );

      if( offset < 0 )
        ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The offset parameter cannot be less than zero." );

      if( count < 0 )
        ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter cannot be less than zero." );

      if( count > buffer.Length - offset )
        ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter exceeds the buffer's remaining length after offset." );

      bool useUnsafe = false;
      if( (int)method >= UnsafeMethodOffset )
      {
        useUnsafe = true;
        method = (CompressionMethod)( (int)method - UnsafeMethodOffset );
      }

      if( !Enum.IsDefined( typeof( CompressionMethod ), method ) )
        ThrowException.ThrowArgumentOutOfRangeException( "method", method, "The compression method is not a valid DecompressionMethod member." );

      switch( method )
      {
        case CompressionMethod.Deflated:
        {
          Decompressor tempDeflate;

          if( useUnsafe )
            tempDeflate = new ManagedDeflateDecompressorUnsafe( -1L, -1L );
          else
            tempDeflate = new ManagedDeflateDecompressor( false, enforceFormatIntegrity );

          // endOfInput set to true tells the decompressor that the given range is the whole input.
          bool endOfInput = true;
          int remaining = 0;
          byte[] decompressedBuffer;

          // remaining is filled by the decompressor but is not used after this call.
          int decompressedLength = tempDeflate.Decompress( buffer, offset, count, ref endOfInput, out decompressedBuffer, out remaining );
          if( decompressedLength < decompressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ decompressedLength ];
            Buffer.BlockCopy( decompressedBuffer, 0, tempBuffer, 0, decompressedLength );
            decompressedBuffer = tempBuffer;
          }

          return decompressedBuffer;
        }

        case CompressionMethod.Deflated64:
        {
          Decompressor tempDeflate64 = new ManagedDeflate64Decompressor( false, enforceFormatIntegrity );
          bool endOfInput = true;
          int remaining = 0;
          byte[] decompressedBuffer;
          int decompressedLength = tempDeflate64.Decompress( buffer, offset, count, ref endOfInput, out decompressedBuffer, out remaining );
          if( decompressedLength < decompressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ decompressedLength ];
            Buffer.BlockCopy( decompressedBuffer, 0, tempBuffer, 0, decompressedLength );
            decompressedBuffer = tempBuffer;
          }

          return decompressedBuffer;
        }

        case CompressionMethod.BZip2:
        {
          Decompressor tempBZIP2 = new ManagedBZip2Decompressor( '\0' );
          bool endOfInput = true;
          int remaining = 0;
          byte[] decompressedBuffer;
          int decompressedLength = tempBZIP2.Decompress( buffer, offset, count, ref endOfInput, out decompressedBuffer, out remaining );
          if( decompressedLength < decompressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ decompressedLength ];
            Buffer.BlockCopy( decompressedBuffer, 0, tempBuffer, 0, decompressedLength );
            decompressedBuffer = tempBuffer;
          }

          return decompressedBuffer;
        }

        case CompressionMethod.BWT:
        {
          Decompressor tempBWT = new ManagedBZip2Decompressor( '\u0001' );
          bool endOfInput = true;
          int remaining = 0;
          byte[] decompressedBuffer;
          int decompressedLength = tempBWT.Decompress( buffer, offset, count, ref endOfInput, out decompressedBuffer, out remaining );
          if( decompressedLength < decompressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ decompressedLength ];
            Buffer.BlockCopy( decompressedBuffer, 0, tempBuffer, 0, decompressedLength );
            decompressedBuffer = tempBuffer;
          }

          return decompressedBuffer;
        }

        case CompressionMethod.LZMA:
        {
          Decompressor tempLzma = DecompressorFactory.CreateLzmaDecompressor();
          bool endOfInput = true;
          int remaining = 0;
          byte[] decompressedBuffer;
          int decompressedLength = tempLzma.Decompress( buffer, offset, count, ref endOfInput, out decompressedBuffer, out remaining );
          if( decompressedLength < decompressedBuffer.Length )
          {
            byte[] tempBuffer = new byte[ decompressedLength ];
            Buffer.BlockCopy( decompressedBuffer, 0, tempBuffer, 0, decompressedLength );
            decompressedBuffer = tempBuffer;
          }

          return decompressedBuffer;
        }

        case CompressionMethod.PPMd:
        {
          // The input stream wraps the caller's array without copying; the false argument makes it
          // read-only.
          using( MemoryStream compressedStream = new MemoryStream( buffer, offset, count, false ) )
          using( MemoryStream decompressedStream = new MemoryStream() )
          using( ManagedPPMdDecompressor tempPpmd = CompressedStream.SetupPPMdDecompression( compressedStream ) )
          {
            bool endOfInput = true;
            tempPpmd.Decompress( compressedStream, decompressedStream, ref endOfInput );

            long length = decompressedStream.Length;

            if( length > Int32.MaxValue )
              throw new OverflowException( "decompressed size " + length.ToString() + " > int.MaxValue" );

            byte[] result = decompressedStream.GetBuffer();
            System.Array.Resize( ref result, (int)length );

            return result;
          }
        }

        case CompressionMethod.Stored:
        {
          byte[] decompressedBuffer = new byte[ count ];
          Array.Copy( buffer, offset, decompressedBuffer, 0, count );
          return decompressedBuffer;
        }
      }

      throw new CompressionInternalException( "An attempt was made to use an unsupported compression method." );
    }

    /// <summary>
    /// The private constructor stops instances from being created; only the static members are
    /// used.
    /// </summary>
    private QuickCompression()
    {
    }
  }
  // class QuickCompression
}
// namespace Xceed.Compression
