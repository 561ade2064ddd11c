using System;
using System.IO;
using System.Linq;
using System.Text;
using SharpZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;
using Xceed.Compression;
using Xceed.Zip;
using Xceed.Zip.ReaderWriter;
using Xunit;
using SystemZipArchive = System.IO.Compression.ZipArchive;
using SharpZipArchive = SharpCompress.Archives.Zip.ZipArchive;

namespace Xceed.Tests
{
  public class ZipWriterTests
  {
    /// <summary>
    /// The even second matters: zip headers keep DOS times in steps of 2 seconds, so 10 reads back
    /// exactly.
    /// </summary>
    private static readonly DateTime Date = new DateTime( 2021, 5, 6, 7, 8, 10 );
    /// <summary>
    /// 21 characters repeated 500 times make 10500 bytes of repetitive ASCII, which deflate
    /// shrinks.
    /// </summary>
    private static readonly byte[] Data = Encoding.ASCII.GetBytes( string.Concat( Enumerable.Repeat( "zip writer test data ", 500 ) ) );

    public ZipWriterTests()
    {
      LicenseGate.Open();
    }

    [Fact]
    public void StoredAndDeflatedToNonSeekableOutputReadBackBySystemIOCompression()
    {
      MemoryStream output = new MemoryStream();
      long progressed = 0;

      // The writer gets an output it can neither seek nor ask for a position.
      using( ZipWriter writer = new ZipWriter( new ForwardOnlyStream( output ) ) )
      {
        writer.TextEncoding = TextEncoding.Unicode;
        writer.AllowUncompressedData = true;
        // BytesProcessed counts within the current item. After two items of Data.Length each, the
        // last value is Data.Length, not twice that.
        writer.ByteProgression += ( sender, e ) => progressed = e.BytesProcessed;

        writer.WriteItemLocalHeader( new ZipItemLocalHeader( "stored.txt" ) { CompressionMethod = CompressionMethod.Stored, UncompressedSize = Data.Length, LastWriteDateTime = Date } );
        writer.WriteItemData( Data );
        writer.WriteItemLocalHeader( new ZipItemLocalHeader( "dossier/é.txt" ) { LastWriteDateTime = Date } );
        writer.WriteItemData( new MemoryStream( Data ) );
        // A folder header gets a trailing slash in its name, "dossier/vide/", and needs no data.
        writer.WriteItemLocalHeader( new ZipItemLocalHeader( "dossier/vide" ) { IsFolder = true } );
        // A header with no data after it gives an entry of length 0.
        writer.WriteItemLocalHeader( new ZipItemLocalHeader( "empty.txt" ) );
        writer.CloseZipFile( new ZipEndHeader() { Comment = "archive comment é" } );
      }

      Assert.Equal( Data.Length, progressed );

      byte[] zip = output.ToArray();
      // The archive comment goes out in Encoding.Default, not in the Unicode TextEncoding set for
      // the items.
      byte[] comment = Encoding.Default.GetBytes( "archive comment é" );

      // The comment ends the file, right after its 2-byte length, which is the last field of the
      // end record.
      Assert.Equal( comment, zip.Skip( zip.Length - comment.Length ) );
      Assert.Equal( comment.Length, BitConverter.ToUInt16( zip, zip.Length - comment.Length - 2 ) );

      using( SystemZipArchive archive = new SystemZipArchive( new MemoryStream( zip ) ) )
      {
        // Entries keep the order they were written in.
        Assert.Equal( new[] { "stored.txt", "dossier/é.txt", "dossier/vide/", "empty.txt" }, archive.Entries.Select( e => e.FullName ) );
        Assert.Equal( Data.Length, archive.Entries[ 0 ].CompressedLength );
        Assert.True( archive.Entries[ 1 ].CompressedLength < Data.Length );

        foreach( var entry in archive.Entries.Take( 2 ) )
        {
          Assert.Equal( Date, entry.LastWriteTime.DateTime );
          Assert.Equal( Data.Length, entry.Length );
          Assert.Equal( Data, ReadAll( entry.Open() ) );
        }

        Assert.Equal( 0, archive.Entries[ 3 ].Length );
      }
    }

    [Theory]
    [InlineData( CompressionMethod.Deflated64 )]
    [InlineData( CompressionMethod.BZip2 )]
    [InlineData( CompressionMethod.LZMA )]
    [InlineData( CompressionMethod.PPMd )]
    [InlineData( ( CompressionMethod )1000 )]
    public void MethodsReadBackBySharpCompress( CompressionMethod method )
    {
      MemoryStream output = WriteOne( new ZipItemLocalHeader( "n€.txt" ) { CompressionMethod = method, UncompressedSize = Data.Length, Comment = "item comment", LastWriteDateTime = Date } );

      using( var archive = SharpZipArchive.Open( output ) )
      {
        var entry = archive.Entries.Single();

        // The € becomes the '_' that WriteOne sets as UnknownCharacterFallbackConversion.
        Assert.Equal( "n_.txt", entry.Key );
        Assert.Equal( "item comment", entry.Comment );
        Assert.Equal( Date, entry.LastModifiedTime );
        Assert.Equal( Data.Length, entry.Size );
        Assert.Equal( Data, ReadAll( entry.OpenEntryStream() ) );
      }
    }

    [Theory]
    [InlineData( EncryptionMethod.Compatible, 0 )]
    [InlineData( EncryptionMethod.WinZipAes, 128 )]
    [InlineData( EncryptionMethod.WinZipAes, 256 )]
    public void EncryptedItemsReadBackBySharpZipLib( EncryptionMethod encryption, int strength )
    {
      MemoryStream output = WriteOne( new ZipItemLocalHeader( "secret.txt" ) { EncryptionMethod = encryption, EncryptionStrength = strength, EncryptionPassword = "pass word" } );

      using( SharpZipFile archive = new SharpZipFile( output ) { Password = "pass word" } )
      {
        var entry = archive[ 0 ];

        Assert.True( entry.IsCrypted );
        Assert.Equal( Data.Length, entry.Size );
        Assert.Equal( Data, ReadAll( archive.GetInputStream( entry ) ) );
      }
    }

    [Fact]
    public void ItemDataBeforeAHeaderOrAfterClosingIsRefused()
    {
      using( ZipWriter writer = new ZipWriter( new MemoryStream() ) )
      {
        // Data is refused before any header, and again once the zip is closed.
        Assert.Throws<InvalidOperationException>( () => writer.WriteItemData( Data ) );
        writer.CloseZipFile();
        Assert.Throws<InvalidOperationException>( () => writer.WriteItemData( Data ) );
      }
    }

    [Fact]
    public void SixtyFiveThousandEntriesNeedZip64()
    {
      MemoryStream output = new MemoryStream();

      // 65536 is one past the 65535 entries a classic end record can count, so this writer, built
      // with true, must use Zip64.
      using( ZipWriter writer = new ZipWriter( output, true ) )
      {
        for( int i = 0; i < 65536; i++ )
          writer.WriteItemLocalHeader( new ZipItemLocalHeader( i.ToString() ) );

        writer.CloseZipFile();
      }

      using( SystemZipArchive archive = new SystemZipArchive( new MemoryStream( output.ToArray() ) ) )
      {
        Assert.Equal( 65536, archive.Entries.Count );
        Assert.Equal( "65535", archive.Entries[ 65535 ].FullName );
      }

      // Built with false, the writer refuses the same count, either while adding headers or at
      // CloseZipFile.
      using( ZipWriter writer = new ZipWriter( new MemoryStream(), false ) )
      {
        Assert.Throws<ZipWriterException>( () =>
        {
          for( int i = 0; i < 65536; i++ )
            writer.WriteItemLocalHeader( new ZipItemLocalHeader( i.ToString() ) );

          writer.CloseZipFile();
        } );
      }
    }

    [Fact]
    public void ItemHeaderReadsBackTheHeadersItWrites()
    {
      // 0x100000000 is 2^32 and 0x200000000 is 2^33. Both are past 32-bit fields, so they go in
      // the Zip64 extra header.
      ItemHeader written = new ItemHeader( "dir/naïve.txt" )
      {
        HasZip64ExtraHeader = true,
        CompressionMethod = ZipCompressionMethod.BZip2,
        Encrypted = true,
        EncryptionMethod = EncryptionMethod.WinZipAes,
        EncryptionStrength = 192,
        CompressedSizeUnsigned = 0x100000000,
        UncompressedSizeUnsigned = 5,
        LocalHeaderOffsetUnsigned = 0x200000000,
        LastModifiedDateTime = Date,
        CreationDateTime = Date.AddDays( -1 ),
        HasCreationDateTime = true,
        FileComment = "c€"
      };
      UnknownExtraHeader unknown = new UnknownExtraHeader( 0x1234 );

      // Three raw bytes go under an ID the code doesn't know, and they must come back unchanged.
      unknown.Read( written, new byte[] { 1, 2, 3 }, 0, 3, true );
      written.ExtraHeaders.AddRange( new ExtraHeader[] { new FileTimesExtraHeader(), new UTF8FilenameExtraHeader(), new UTF8CommentExtraHeader(), unknown } );

      MemoryStream stream = new MemoryStream();
      int length;

      written.WriteCentralHeader( stream, out length );
      // The 24 bytes are a 4-byte signature, a 4-byte CRC, and 8-byte compressed and uncompressed
      // sizes in the Zip64 form.
      stream.Write( written.WriteDescriptorHeader(), 0, 24 );
      stream.Position = 0;

      ItemHeader read = new ItemHeader( null );

      // The read consumes exactly the bytes written.
      Assert.Equal( length, read.ReadCentralHeader( stream ) );
      Assert.Equal( 24, read.ReadDescriptorHeader( stream ) );
      Assert.Equal( new object[] { "dir/naïve.txt", "c€", ZipCompressionMethod.BZip2, EncryptionMethod.WinZipAes, 192, 0x100000000UL, 0x200000000UL, Date.AddDays( -1 ) },
        new object[] { read.FullName, read.FileComment, read.CompressionMethod, read.EncryptionMethod, read.EncryptionStrength, read.CompressedSizeUnsigned, read.LocalHeaderOffsetUnsigned, read.CreationDateTime } );

      MemoryStream rewritten = new MemoryStream();

      read.WriteCentralHeader( rewritten, out length );
      // Take(length) skips the descriptor after the central header, and rewriting what was read
      // must give the same bytes.
      Assert.Equal( stream.ToArray().Take( length ), rewritten.ToArray() );
    }

    /// <summary>
    /// One item written with Data in two pieces, through WriteItemData and GetItemDataStream.
    /// </summary>
    private static MemoryStream WriteOne( ZipItemLocalHeader header )
    {
      MemoryStream output = new MemoryStream();

      // The output must stay open after the writer is disposed, for the rewind and the readers.
      using( ZipWriter writer = new ZipWriter( output ) )
      {
        writer.AllowUncompressedData = true;
        writer.UnknownCharacterFallbackConversion = ( byte )'_';
        writer.WriteItemLocalHeader( header );
        // 1000 bytes go through WriteItemData and the other 9500 through the data stream.
        writer.WriteItemData( Data, 0, 1000 );
        writer.GetItemDataStream().Write( Data, 1000, Data.Length - 1000 );
        writer.CloseZipFile();
      }

      output.Position = 0;
      return output;
    }

    private static byte[] ReadAll( Stream stream )
    {
      using( MemoryStream copy = new MemoryStream() )
      {
        stream.CopyTo( copy );
        // The source is disposed here, so callers pass streams they don't keep.
        stream.Dispose();
        return copy.ToArray();
      }
    }

    /// <summary>
    /// An output that can't seek or tell its position.
    /// </summary>
    private class ForwardOnlyStream : Stream
    {
      public ForwardOnlyStream( Stream inner ) { m_inner = inner; }
      public override bool CanRead { get { return false; } }
      public override bool CanSeek { get { return false; } }
      public override bool CanWrite { get { return true; } }
      /// <summary>
      /// Length and Position throw, so the writer can't learn how far it has written.
      /// </summary>
      public override long Length { get { throw new NotSupportedException(); } }
      public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
      public override void Flush() { }
      public override int Read( byte[] buffer, int offset, int count ) { throw new NotSupportedException(); }
      public override long Seek( long offset, SeekOrigin origin ) { throw new NotSupportedException(); }
      public override void SetLength( long value ) { throw new NotSupportedException(); }
      public override void Write( byte[] buffer, int offset, int count ) { m_inner.Write( buffer, offset, count ); }
      private Stream m_inner;
    }
  }
}
