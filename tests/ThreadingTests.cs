using System;
using System.IO;
using System.Linq;
using Xceed.Compression;
using Xceed.Utils.Threading;
using Xceed.Zip.ReaderWriter;
using Xunit;
using SharpZipArchive = SharpCompress.Archives.Zip.ZipArchive;

namespace Xceed.Tests
{
  public class ThreadingTests
  {
    public ThreadingTests()
    {
      LicenseGate.Open();
    }

    // PPMd items run in place on the calling thread, between the threaded ones.
    private static readonly CompressionMethod[] Methods = { CompressionMethod.Deflated, CompressionMethod.PPMd, CompressionMethod.BZip2, CompressionMethod.Stored,
      CompressionMethod.LZMA, CompressionMethod.Deflated64, CompressionMethod.PPMd, CompressionMethod.Deflated, CompressionMethod.Stored, CompressionMethod.Deflated };
    /// <summary>
    /// Sizes pair by index with Methods, including the 0-byte and 1-byte items.
    /// </summary>
    private static readonly int[] Sizes = { 400000, 3000, 10, 150000, 200000, 1, 120000, 0, 70000, 5 };

    [Fact]
    public void QueuedItemsReadBackCompleteAndInQueueOrder()
    {
      MemoryStream output = new MemoryStream();

      using( ZipWriterMultiThreadManager manager = new ZipWriterMultiThreadManager( 3, 64 * 1024 ) )
      using( ZipWriter writer = new ZipWriter( output ) )
      {
        writer.AllowUncompressedData = true;
        writer.MultiThreadManager = manager;

        for( int i = 0; i < Sizes.Length; i++ )
          writer.QueueItem( new ZipItemLocalHeader( "f" + i ) { CompressionMethod = Methods[ i ], UncompressedSize = Sizes[ i ] }, Data( i, Sizes[ i ] ), WriteInChunks );

        writer.CloseZipFile();
      }

      output.Position = 0;

      using( var archive = SharpZipArchive.Open( output ) )
      {
        var entries = archive.Entries.ToList();

        // Entries come out in queue order, whatever order the threads finish in.
        Assert.Equal( Sizes.Select( ( size, i ) => "f" + i ), entries.Select( e => e.Key ) );

        for( int i = 0; i < Sizes.Length; i++ )
        {
          using( MemoryStream copy = new MemoryStream() )
          {
            entries[ i ].OpenEntryStream().CopyTo( copy );
            Assert.Equal( Data( i, Sizes[ i ] ), copy.ToArray() );
          }
        }
      }
    }

    /// <summary>
    /// Queued items with no data, encrypted or not, and a folder are empty Stored entries, as the
    /// single-threaded writer writes them.
    /// </summary>
    [Fact]
    public void QueuedItemsWithNoDataAreEmptyStoredEntries()
    {
      MemoryStream output = new MemoryStream();

      using( ZipWriterMultiThreadManager manager = new ZipWriterMultiThreadManager( 2, 64 * 1024 ) )
      using( ZipWriter writer = new ZipWriter( output ) )
      {
        writer.MultiThreadManager = manager;
        writer.QueueItem( new ZipItemLocalHeader( "deflated" ), new byte[ 0 ], WriteInChunks );
        writer.QueueItem( new ZipItemLocalHeader( "zipcrypto" ) { EncryptionPassword = "pw" }, new byte[ 0 ], WriteInChunks );
        writer.QueueItem( new ZipItemLocalHeader( "aes" ) { EncryptionPassword = "pw", EncryptionMethod = Xceed.Zip.EncryptionMethod.WinZipAes }, new byte[ 0 ], WriteInChunks );
        writer.QueueItem( new ZipItemLocalHeader( "folder" ) { IsFolder = true }, new byte[ 0 ], WriteInChunks );
        writer.CloseZipFile();
      }

      output.Position = 0;

      using( var archive = SharpZipArchive.Open( output ) )
      {
        Assert.Equal( new[] { "deflated", "zipcrypto", "aes", "folder/" }, archive.Entries.Select( e => e.Key ) );
        // Every entry must come out uncompressed and unencrypted, with 0 compressed bytes.
        Assert.All( archive.Entries, e => Assert.Equal( new object[] { SharpCompress.Common.CompressionType.None, false, 0L }, new object[] { e.CompressionType, e.IsEncrypted, e.CompressedSize } ) );
      }
    }

    [Fact]
    public void ThrowingProviderSurfacesFromCloseZipFile()
    {
      using( ZipWriterMultiThreadManager manager = new ZipWriterMultiThreadManager( 3, 64 * 1024 ) )
      using( ZipWriter writer = new ZipWriter( new MemoryStream() ) )
      {
        writer.MultiThreadManager = manager;

        for( int i = 0; i < 4; i++ )
          writer.QueueItem( new ZipItemLocalHeader( "f" + i ), Data( i, 20000 ), WriteInChunks );

        // This provider throws on its first call, after four good items are queued.
        writer.QueueItem( new ZipItemLocalHeader( "bad" ), ( ZipItemLocalHeader header, ref object userData, IMultiThreadWriteItemData data ) =>
        {
          throw new IOException( "source lost" );
        } );

        ZipWriterException exception = Assert.Throws<ZipWriterException>( () => writer.CloseZipFile() );
        // The provider's exception arrives wrapped, as the inner exception of ZipWriterException.
        Assert.IsType<IOException>( exception.InnerException );

        // The manager still waits for the next writer's items after a failed run.
        MemoryStream output = new MemoryStream();

        using( ZipWriter next = new ZipWriter( output ) )
        {
          next.MultiThreadManager = manager;

          for( int i = 0; i < 4; i++ )
            next.QueueItem( new ZipItemLocalHeader( "g" + i ), Data( i, 200000 ), WriteInChunks );

          next.CloseZipFile();
        }

        output.Position = 0;

        using( var archive = SharpZipArchive.Open( output ) )
          Assert.Equal( new[] { "g0", "g1", "g2", "g3" }, archive.Entries.Select( e => e.Key ) );
      }
    }

    /// <summary>
    /// A pool too big for 32 bits or for memory is refused, down to the smallest pool; the block
    /// past the locked ones and a block asked of an empty pool come without an overflow.
    /// </summary>
    [Fact]
    public void BlockManagersRefuseWhatDoesNotFitAndCountEveryBlock()
    {
      // 5000 blocks of 1 MiB is 5,242,880,000 bytes, which is past the 4,294,967,295 that 32 bits
      // can hold.
      Assert.False( new CMemBlockManager( 1024 * 1024 ).AllocateSpace( 5000 ) );

      using( CMemBlockManagerMt manager = new CMemBlockManagerMt( 1024 * 1024 ) )
        Assert.Equal( MyWindows.E_OUTOFMEMORY, manager.AllocateSpaceAlways( 5000, 3000 ) );

      using( CMemBlockManagerMt manager = new CMemBlockManagerMt( 16 ) )
      {
        Assert.Equal( 0u, manager.AllocateSpace( 2, 1 ) );
        // With 16-byte blocks and two blocks allocated, the first two come back as 0 and 16. The
        // third, past them, is uint.MaxValue rather than an overflowed value.
        Assert.Equal( new[] { 0u, 16u, uint.MaxValue }, new[] { manager.AllocateBlock(), manager.AllocateBlock(), manager.AllocateBlock() } );
      }
    }

    /// <summary>
    /// Writes the item's bytes 50000 at a time, one call each, keeping what is left in userData.
    /// </summary>
    private static bool WriteInChunks( ZipItemLocalHeader header, ref object userData, IMultiThreadWriteItemData data )
    {
      // userData starts as the whole array given to QueueItem. An empty array writes 0 bytes and
      // finishes on the first call.
      byte[] rest = ( byte[] )userData;
      int count = Math.Min( 50000, rest.Length );

      data.WriteItemData( rest, 0, count );
      userData = rest.Skip( count ).ToArray();

      return ( count == rest.Length );
    }

    private static byte[] Data( int seed, int size )
    {
      // The bytes follow a pattern set by the seed, so they are the same on every run and some of
      // them repeat.
      return Enumerable.Range( 0, size ).Select( i => ( byte )( ( i / ( seed + 3 ) ) % 61 + ( i * seed ) % 7 ) ).ToArray();
    }
  }
}
