using System;
using System.IO;
using System.Linq;
using System.Text;
using SharpCompress.Compressors;
using SharpCompress.Compressors.Deflate64;
using Xceed.Compression;
using Xceed.Compression.LZMA;
using Xceed.Utils.Streams;
using Xunit;

namespace Xceed.Tests
{
  public class DeriveBytesRfc2898Tests
  {
    // RFC 6070, PBKDF2-HMAC-SHA1 test vectors (the class refuses fewer than 10 iterations).
    [Theory]
    [InlineData( "password", "salt", 4096, "4b26e5f19ecd8cad1b1bff6b7839d8b12183b633" )]
    [InlineData( "passwordPASSWORDpassword", "saltSALTsaltSALTsaltSALTsaltSALTsalt", 4096, "3dd9f6e373395ee4ea7f7ca2e34d7c5ec6114032301f108abc" )]
    public void GivesRfc6070Vectors( string password, string salt, int iterations, string expected )
    {
      DeriveBytesRfc2898 derive = new DeriveBytesRfc2898( password, System.Text.Encoding.ASCII.GetBytes( salt ), iterations );
      // Two hex digits per byte: 40 digits ask for 20 bytes and 50 digits ask for 25.
      byte[] key = derive.GetBytes( expected.Length / 2 );
      // BitConverter writes "4B-00-..."; the dashes are dropped and the case lowered to match the
      // vectors.
      Assert.Equal( expected, BitConverter.ToString( key ).Replace( "-", "" ).ToLowerInvariant() );
    }
  }

  public class CompressionTests
  {
    /// <summary>
    /// 45 bytes repeated 400 times gives 18000 bytes. Every method but Stored must bring this under
    /// 4500 bytes.
    /// </summary>
    private static readonly byte[] Text = Encoding.ASCII.GetBytes( string.Concat( Enumerable.Repeat( "The quick brown fox jumps over the lazy dog. ", 400 ) ) );

    private static byte[] ReadAll( Stream stream )
    {
      MemoryStream output = new MemoryStream();
      stream.CopyTo( output );
      return output.ToArray();
    }

    /// <summary>
    /// The two values past the named members must round-trip like the others.
    /// </summary>
    [Theory]
    [InlineData( CompressionMethod.Stored )]
    [InlineData( CompressionMethod.Deflated )]
    [InlineData( CompressionMethod.Deflated64 )]
    [InlineData( CompressionMethod.BZip2 )]
    [InlineData( CompressionMethod.BWT )]
    [InlineData( CompressionMethod.LZMA )]
    [InlineData( CompressionMethod.PPMd )]
    [InlineData( CompressionMethod.Deflated + 1000 )]
    [InlineData( CompressionMethod.BZip2 + 1000 )]
    public void RoundTripsEachMethod( CompressionMethod method )
    {
      byte[] compressed = QuickCompression.Compress( Text, method, CompressionLevel.Normal );
      Assert.Equal( Text, QuickCompression.Decompress( compressed, method ) );
      if( method != CompressionMethod.Stored )
        Assert.True( compressed.Length < Text.Length / 4 );

      // The zip code's path: a CompressedStream that writes, then one that reads.
      MemoryStream written = new MemoryStream();
      using( CompressedStream stream = new CompressedStream( written, method, CompressionLevel.Normal ) )
        stream.Write( Text, 0, Text.Length );
      using( CompressedStream stream = new CompressedStream( new MemoryStream( written.ToArray(), false ), method, CompressionLevel.Normal ) )
        Assert.Equal( Text, ReadAll( stream ) );

      // Closed unwritten at the end of its output, it still ends valid (empty) compressed data.
      MemoryStream empty = new MemoryStream();
      new CompressedStream( empty, method, CompressionLevel.Normal ).Close();
      using( CompressedStream stream = new CompressedStream( new MemoryStream( empty.ToArray(), false ), method, CompressionLevel.Normal ) )
        Assert.Empty( ReadAll( stream ) );

      // Empty raw deflate data is the empty final block, as zlib writes it.
      if( ( method == CompressionMethod.Deflated ) || ( method == CompressionMethod.Deflated64 ) || ( method == CompressionMethod.Deflated + 1000 ) )
        Assert.Equal( new byte[] { 3, 0, 3, 0 }, empty.ToArray().Concat( QuickCompression.Compress( new byte[ 0 ], method, CompressionLevel.Normal ) ) );
    }

    [Fact]
    public void RoundTripsLzmaWithZipHeader()
    {
      MemoryStream written = new MemoryStream();
      using( CompressedStream stream = new CompressedStream( written, CompressorFactory.CreateLzmaCompressor( CompressionLevel.Normal, LZMAHeaderType.Zip ) ) )
        stream.Write( Text, 0, Text.Length );
      byte[] data = written.ToArray();
      // The zip header type puts these four bytes before the LZMA data.
      Assert.Equal( new byte[] { 9, 20, 5, 0 }, data.Take( 4 ) );
      // The zip header type needs both the compressed and the uncompressed length up front.
      Decompressor decompressor = DecompressorFactory.CreateLzmaDecompressor( data.Length, Text.Length, LZMAHeaderType.Zip );
      using( CompressedStream stream = new CompressedStream( new MemoryStream( data ), decompressor ) )
        Assert.Equal( Text, ReadAll( stream ) );
    }

    [Fact]
    public void PackageDecodesOurDeflate64()
    {
      // A random block seen again 40000 bytes later (distance code 30) and a 200000-byte run
      // (length code 285), written in pieces across the encoder's buffer.
      byte[] block = new byte[ 40000 ];
      new Random( 5 ).NextBytes( block );
      // 40000 + 40000 + 200000 + 18000 + 18000 = 316000 bytes. In 70000-byte pieces that is five
      // calls, and only the last one (36000 bytes) is flagged final.
      byte[] data = block.Concat( block ).Concat( new byte[ 200000 ] ).Concat( Text ).Concat( Text ).ToArray();

      Compressor compressor = new ManagedDeflate64Compressor( 6 );
      MemoryStream compressed = new MemoryStream();
      for( int offset = 0; offset < data.Length; offset += 70000 )
      {
        byte[] piece;
        int count = compressor.Compress( data, offset, Math.Min( 70000, data.Length - offset ), offset + 70000 >= data.Length, out piece );
        compressed.Write( piece, 0, count );
      }

      // The random block alone costs about 40000 bytes, so its repeat and the zero run must cost
      // almost nothing.
      Assert.True( compressed.Length < 45000 );
      compressed.Position = 0;
      // An independent decoder from SharpCompress reads the output, so the encoder's own decoder
      // can't hide a format error.
      Assert.Equal( data, ReadAll( new Deflate64Stream( compressed, CompressionMode.Decompress ) ) );
    }

    [Fact]
    public void RefusesDataThatIsNotCompressed()
    {
      byte[] garbage = Enumerable.Repeat( ( byte )0xFF, 64 ).ToArray();
      Assert.Throws<CompressionException>( () => QuickCompression.Decompress( garbage, CompressionMethod.Deflated ) );
      // LZMA failures only have to come out as some IOException, not as CompressionException.
      Assert.ThrowsAny<IOException>( () => QuickCompression.Decompress( garbage, CompressionMethod.LZMA ) );

      // BZip2's decoder reads its header when it is made: that failure is turned the same way.
      byte[] header = Encoding.ASCII.GetBytes( "BZh9" );
      Assert.Throws<CompressionException>( () => QuickCompression.Decompress( header, CompressionMethod.BZip2 ) );
      Assert.Throws<CompressionException>( () => ReadAll( new CompressedStream( new MemoryStream( header ), CompressionMethod.BWT, CompressionLevel.Normal ) ) );

      // With integrity checks off, a bare header reads as empty data instead of throwing.
      ManagedBZip2Decompressor lenient = new ManagedBZip2Decompressor( '\0' ) { EnforceFormatIntegrity = false };
      Assert.Empty( ReadAll( new CompressedStream( new MemoryStream( header ), lenient ) ) );
    }

    private static byte[] AesEncrypt( byte[] data, string password, Rfc2898DeriveBytesManager manager )
    {
      MemoryStream output = new MemoryStream();
      using( AesEncryptionStream stream = new AesEncryptionStream( output, manager, password, 256, true ) )
        stream.Write( ( byte[] )data.Clone(), 0, data.Length );
      return output.ToArray();
    }

    [Fact]
    public void AesRoundTripsAndRefusesWrongPasswordOrAlteredData()
    {
      using( Rfc2898DeriveBytesManager manager = new Rfc2898DeriveBytesManager() )
      {
        byte[] encrypted = AesEncrypt( Text, "secret", manager );
        // At 256 bits, encryption adds a fixed 28 bytes (16 + 2 + 10) and nothing per data byte.
        Assert.Equal( 16 + 2 + Text.Length + 10, encrypted.Length );

        // Twice through the same manager: the second read takes the cached keys.
        for( int i = 0; i < 2; i++ )
          using( AesEncryptionStream stream = new AesEncryptionStream( new MemoryStream( encrypted ), manager, "secret", 256, false ) )
            Assert.Equal( Text, ReadAll( stream ) );

        // A wrong password is refused when the stream is built, before any read.
        Assert.Throws<EncryptionException>( () => new AesEncryptionStream( new MemoryStream( encrypted ), "wrong", 256, false ) );

        encrypted[ 100 ] ^= 1;
        // With auto-verify off, reading altered data completes, and the mismatch shows only when
        // the value is checked afterwards.
        AesEncryptionStream altered = new AesEncryptionStream( new MemoryStream( encrypted ), "secret", 256, false );
        altered.AutoVerifyAuthenticationValue = false;
        ReadAll( altered );
        Assert.False( altered.VerifyAuthenticationValue() );
      }
    }

    [Fact]
    public void AesEntriesWithOnePasswordDiffer()
    {
      using( Rfc2898DeriveBytesManager manager = new Rfc2898DeriveBytesManager() )
        Assert.NotEqual( AesEncrypt( Text, "secret", manager ), AesEncrypt( Text, "secret", manager ) );
    }

    [Fact]
    public void ZipCryptoRoundTripsAndRefusesWrongPassword()
    {
      int refused = 0;
      for( int i = 0; i < 3; i++ )
      {
        MemoryStream output = new MemoryStream();
        using( ZCryptStream stream = new ZCryptStream( output, "secret", null, ( ushort )0xBEEF, true, true ) )
          stream.Write( Text, 0, Text.Length );
        byte[] encrypted = output.ToArray();
        // A fixed 12-byte header and no trailer.
        Assert.Equal( 12 + Text.Length, encrypted.Length );

        using( ZCryptStream stream = new ZCryptStream( new MemoryStream( encrypted ), "secret", null, 0xBEEFL, false ) )
          Assert.Equal( Text, ReadAll( stream ) );

        // The header checks one byte, so a wrong password passes it once in 256 tries.
        try
        {
          Assert.NotEqual( Text, ReadAll( new ZCryptStream( new MemoryStream( encrypted ), "wrong", null, 0xBEEFL, false ) ) );
        }
        catch( ZCryptException )
        {
          refused++;
        }
      }

      // Three tries make the chance that no wrong password is refused (1/256)^3.
      Assert.True( refused > 0 );
    }

    [Fact]
    public void ChecksumStreamGivesCrc32AndRefusesMismatch()
    {
      byte[] check = Encoding.ASCII.GetBytes( "123456789" );
      // 0xCBF43926 is the standard CRC-32 check value for "123456789".
      Assert.Equal( 0xCBF43926u, ChecksumStream.CalculateCrc32( check, 0, check.Length, 0 ) );

      ChecksumStream stream = new ChecksumStream( new MemoryStream( check ), ChecksumType.CRC32, 0x12345678 );
      // The expected value 0x12345678 does not match, so reading to the end throws, yet Checksum
      // still holds the computed CRC.
      Assert.Throws<IOException>( () => ReadAll( stream ) );
      Assert.Equal( unchecked( ( int )0xCBF43926 ), stream.Checksum );
    }
  }
}
