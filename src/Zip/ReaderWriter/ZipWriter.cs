using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xceed.Compression;
using Xceed.Compression.LZMA;
using Xceed.FileSystem.Threading;
using Xceed.Utils.Dates;
using Xceed.Utils.Streams;
#pragma warning disable 1574  // for "no valid reference", above class/member cref values

using Xceed.Zip;
using Xceed.FileSystem;

namespace Xceed.Zip.ReaderWriter
{
  /// <summary>
  /// Provides the foundation to write Zip files. It allows to write the Zip entries, compute the CRC and compress/encrypt the files.
  /// </summary>
  public class ZipWriter : IDisposable
  {

    /// <summary>
    /// Gets a <see cref="T:System.IO.Stream"/> where the Zip archive being written will be output.
    /// </summary>
    /// <value></value>
    public Stream OutputStream
    {
      get
      {
        return m_originalOutputStream;
      }
    }

    /// <summary>
    /// Closes the stream passed to the constructor upon closing this object.
    /// </summary>
    /// <value>True if the stream will close, false if it won't.</value>
    public bool AllowOutputStreamClosure
    {
      get
      {
        return m_closeOutputStream;
      }

      set
      {
        m_closeOutputStream = value;
      }
    }

    /// <summary>
    /// Gets a <see cref="bool"/> indicating whether the ZipWriter can use he Zip64 format extensions to write values exceeding the uint range.
    /// </summary>
    public bool AllowZip64Extensions
    {
      get
      {
        return m_allowZip64;
      }
    }

    /// <summary>
    /// Gets or sets the object that contains the Aes algorithm to be used for encryption and decryption.
    /// </summary>
    public IAesAlgorithmManager AesAlgorithmManager
    {
      get
      {
        return m_aesAlgorithmManager;
      }

      set
      {
        m_aesAlgorithmManager = value;
      }
    }

    /// <summary>
    /// Gets or sets a <see cref="bool"/> indicating whether the ZipWriter use uncompressed to store the entries in the Zip file if it doesn't know how to use the specified compression method.
    /// </summary>
    public bool AllowUncompressedData
    {
      get
      {
        return m_allowUncompressedData;
      }

      set
      {
        m_allowUncompressedData = value;
      }
    }
    /// <summary>
    /// Gets or sets a <see cref="TextEncoding"/> that determines how the ZipWriter will encode the text values inside the Zip archive.
    /// </summary>
    public TextEncoding TextEncoding
    {
      get
      {
        return m_textEncoding;
      }

      set
      {
        m_textEncoding = value;
      }
    }
    /// <summary>
    /// Gets or sets a <see cref="bool"/> indicating whether the ZipWriter should use the machines OEM code page for filenames on MS-DOS items when UnicodeNone is used as the current text encoding.
    /// </summary>
    public bool UseLocalMachineOEMCodePageForFilenames
    {
      get
      {
        return m_useLocalMachineOEMCodePageForFilenames;
      }

      set
      {
        m_useLocalMachineOEMCodePageForFilenames = value;
      }
    }
    /// <summary>
    /// Gets or sets a byte value specifying what the ZipWriter will convert unknown characters to.
    /// By default this value is 0x00 which means no conversion, other valid values include 0x20 for space (' '), 0x2D for dash ('-'), or 0x5F for underscore ('_').
    /// </summary>
    public byte UnknownCharacterFallbackConversion
    {
      get
      {
        return m_unknownCharacterFallbackConversion;
      }

      set
      {
        m_unknownCharacterFallbackConversion = value;
      }
    }
    /// <summary>
    /// Gets or sets a <see cref="bool"/> indicating whether the ZipWriter should use the original (unsafe) version of a compression method when writing the file.
    /// </summary>
    public bool UseUnsafeCompressionMethodVersions
    {
      get
      {
        return m_useUnsafeCompressionMethodVersions;
      }

      set
      {
        m_useUnsafeCompressionMethodVersions = value;
      }
    }

    /// <summary>
    /// Gets or sets a <see cref="System.Text.Encoding"/> used to convert passwords to arrays of bytes. Setting this property to null is equivalent to setting it to <see cref="System.Text.Encoding.Default"/>.
    /// </summary>
    public Encoding DefaultPasswordTextEncoding
    {
      get
      {
        return m_defaultPasswordTextEncoding;
      }

      set
      {
        m_defaultPasswordTextEncoding = value;
      }
    }

    public ZipWriterMultiThreadManager MultiThreadManager
    {
      get
      {
        return m_multiThreadManager;
      }

      set
      {
        m_multiThreadManager = value;
      }
    }

    /// <summary>
    /// Public entry point. Passing null only finishes the pending item, which is why it is still
    /// allowed while a MultiThreadManager is assigned; CloseZipFile relies on that.
    /// </summary>
    public void WriteItemLocalHeader( ZipItemLocalHeader zipItemLocalHeader )
    {
      if( m_itemInfoList == null )
        throw new ObjectDisposedException( "ZipWriter" );

      if( m_multiThreadManager != null && zipItemLocalHeader != null )
        throw new InvalidOperationException( "WriteItemLocalHeader() cannot be called while a MultiThreadManager object is assigned to ZipWriter. Set the MultiThreadManager property to 'null' to use the single-threaded API." );

      this.WriteItemLocalHeaderInternal( zipItemLocalHeader );
    }

    /// <summary>
    /// Drives the per-item state machine. It first finishes whatever item is pending, then prepares
    /// the new header, if any. With a null header it only finishes the pending item and leaves the
    /// state at ACQUIRE_LOCAL_HEADER.
    /// </summary>
    private void WriteItemLocalHeaderInternal( ZipItemLocalHeader zipItemLocalHeader )
    {
      // WRITE_LOCAL_HEADER here means a header was accepted but no data ever followed. The item is
      // written now as an empty Stored entry with zero sizes and CRC, so no data descriptor is
      // needed.
      if( m_zipWriterState == ZipWriterState.WRITE_LOCAL_HEADER )
      {
        //nothing to write, the zip item has no data
        m_currentItemInfo.Streaming = true;
        m_currentItemInfo.HasZip64ExtraHeader = false;
        m_currentItemInfo.Encrypted = false;
        m_currentItemInfo.HasDescriptorHeader = false;
        m_currentItemInfo.CompressionMethod = ZipCompressionMethod.Stored;
        m_currentItemInfo.CompressionLevel = CompressionLevel.Normal;
        m_currentItemInfo.Crc32 = 0;
        m_currentItemInfo.CompressedSizeUnsigned = 0;
        m_currentItemInfo.UncompressedSizeUnsigned = 0;
        // The offset is taken before the header bytes are written, so it points at the start of
        // this item's local header.
        m_currentItemInfo.LocalHeaderOffset = m_innerStream.Position;

        try
        {
          // We don't want to flush this stream so we use its real type to get at the buffer.
          MemoryStream headerStream = ( MemoryStream )m_headerWriter.BaseStream;

          long initialPosition = headerStream.Position;
          // The header is built in the 64 KB memory buffer and then copied to the output in one
          // write. The buffer is never flushed itself.
          m_currentItemInfo.WriteLocalHeader( m_headerWriter, m_textData, ReaderWriterItemInfo.AvailableExtraHeaders );


          byte[] outputBuffer;
          int outputOffset = 0;
          // GetBuffer is valid because the MemoryStream was created with publiclyVisible set to
          // true in the constructor.
          outputBuffer = headerStream.GetBuffer();
          checked
          {
            // The checked conversion throws OverflowException rather than writing a truncated
            // length if a header ever exceeds the int range.
            int bytesToWrite = ( int ) ( headerStream.Position - initialPosition );

            m_innerStream.Write( outputBuffer, outputOffset, bytesToWrite );
          }
        }
        finally
        {
          // Time to reset our stream position for future header writes.
          m_headerWriter.BaseStream.Position = 0;
        }

        // AddItem can throw once too many items are added without Zip64. The header bytes are
        // already in the output by then.
        this.AddItem( m_currentItemInfo );

        m_zipWriterState = ZipWriterState.ACQUIRE_LOCAL_HEADER;
      }
      else if( m_zipWriterState == ZipWriterState.WRITE_DATA )
      {
        m_zipWriterState = ZipWriterState.WRITE_DATA_DESCRIPTOR;
        this.WriteItemDataDescriptor( m_currentItemInfo );
        m_zipWriterState = ZipWriterState.ACQUIRE_LOCAL_HEADER;
      }

      if( zipItemLocalHeader == null )
        return;

      // Only reached with a non-null header, so closing the file with a null header never trips
      // this check.
      if( m_zipWriterState == ZipWriterState.WRITE_CENTRAL_DIRECTORY )
        throw new InvalidOperationException( "The Zip file has been completed. No new items can be added." );

      // The state moves to WRITE_LOCAL_HEADER only after the parameters are validated. If
      // validation throws, the writer stays in ACQUIRE_LOCAL_HEADER.
      this.PrepareCompressionParameters( zipItemLocalHeader );

      m_zipWriterState = ZipWriterState.WRITE_LOCAL_HEADER;
    }

    private void PrepareCompressionParameters( ZipItemLocalHeader zipItemLocalHeader )
    {
      this.PrepareCompressionParameters( zipItemLocalHeader, out m_currentZipItemLocalHeader, out m_compressionMethod, out m_compressionLevel, out m_encryptionMethod, out m_encryptionPassword, out m_currentItemInfo, out m_compressedSize, out m_uncompressedSize );
    }

    /// <summary>
    /// Resolves the method, level and encryption settings for one item into out parameters. That
    /// lets the single-threaded path fill the writer's fields and lets a MultiThreadItem fill its
    /// own copies from the same logic.
    /// </summary>
    private void PrepareCompressionParameters( ZipItemLocalHeader zipItemLocalHeader, out ZipItemLocalHeader currentZipItemLocalHeader, out CompressionMethod compressionMethod, out CompressionLevel compressionLevel, out EncryptionMethod encryptionMethod, out string encryptionPassword, out ReaderWriterItemInfo currentItemInfo, out ulong compressedSize, out ulong uncompressedSize )
    {
      // First, archive header values
      bool useUnsafeCompressionVersion = false;

      compressionMethod = zipItemLocalHeader.CompressionMethod;
      useUnsafeCompressionVersion = m_useUnsafeCompressionMethodVersions;

      // Unsafe methods are encoded as the real method value plus 1000 (e.g. Deflate = 8 so UnsafeDeflate = 1008, BZip2 = 12 so UnsafeBZip2 = 1012, etc.)
      if( ( int )compressionMethod >= 1000 )
      {
        // Example: 1012 becomes 12 (BZip2) and forces the unsafe version for this item, even when
        // UseUnsafeCompressionMethodVersions is false.
        compressionMethod -= 1000;
        useUnsafeCompressionVersion = true;
      }

      compressionLevel = zipItemLocalHeader.CompressionLevel;
      encryptionMethod = zipItemLocalHeader.EncryptionMethod;
      encryptionPassword = zipItemLocalHeader.EncryptionPassword;

      // WillUseCompression may rewrite the method and level by reference. When it reports no
      // compression and AllowUncompressedData is false, the item is written as Deflated at
      // NoCompression instead of being Stored.
      if( !CompressedStream.WillUseCompression( ref compressionMethod, ref compressionLevel ) )
      {
        if( !m_allowUncompressedData )
        {
          compressionMethod = CompressionMethod.Deflated;
          compressionLevel = CompressionLevel.NoCompression;
        }
      }

      // This check runs after the method resolution but before any item state is created, so a
      // rejected header leaves the current item fields untouched.
      if( string.IsNullOrEmpty( zipItemLocalHeader.FileName ) )
        throw new ArgumentNullException( "FileName can't be null or empty." );

      // Then, item header values
      currentZipItemLocalHeader = zipItemLocalHeader;
      currentItemInfo = new ReaderWriterItemInfo( zipItemLocalHeader );
      currentItemInfo.HasZip64ExtraHeader = m_allowZip64;
      currentItemInfo.LanguageEncoding = ( m_textEncoding == TextEncoding.Unicode );
      currentItemInfo.FileComment = zipItemLocalHeader.Comment;
      currentItemInfo.IsFolder = zipItemLocalHeader.IsFolder;
      currentItemInfo.LastModifiedDateTime = zipItemLocalHeader.LastWriteDateTime;
      currentItemInfo.UseLocalMachineOEMCodePageForFilenames = m_useLocalMachineOEMCodePageForFilenames;
      currentItemInfo.UnknownCharacterFallbackConversion = m_unknownCharacterFallbackConversion;

      // For Stored items both sizes are known up front and equal, taken from the header (0 when
      // null). The header's UncompressedSize is then cleared, and that change is visible to the
      // caller who passed the header.
      if( compressionMethod == CompressionMethod.Stored )
      {
        currentItemInfo.UncompressedSizeUnsigned = ( ulong )zipItemLocalHeader.UncompressedSize.GetValueOrDefault();
        currentItemInfo.CompressedSizeUnsigned = currentItemInfo.UncompressedSizeUnsigned;
        zipItemLocalHeader.UncompressedSize = null;
      }
      compressedSize = 0;
      uncompressedSize = 0;
      currentItemInfo.CompressionLevel = compressionLevel;

      // Encryption is applied only when a password is present. An EncryptionMethod set without a
      // password is recorded but has no effect.
      if( !string.IsNullOrEmpty( encryptionPassword ) )
      {
        currentItemInfo.Encrypted = true;
      }

      currentItemInfo.EncryptionMethod = encryptionMethod;
      currentItemInfo.UseUnsafeCompressionMethodVersions = useUnsafeCompressionVersion;

      switch( compressionMethod )
      {
        case CompressionMethod.BWT:
          currentItemInfo.CompressionMethod = ZipCompressionMethod.BWT;
          break;
        case CompressionMethod.BZip2:
          currentItemInfo.CompressionMethod = ZipCompressionMethod.BZip2;
          break;
        case CompressionMethod.Deflated:
          currentItemInfo.CompressionMethod = ZipCompressionMethod.Deflated;
          break;
        case CompressionMethod.Deflated64:
          currentItemInfo.CompressionMethod = ZipCompressionMethod.Deflated64;
          break;
        case CompressionMethod.LZMA:
          currentItemInfo.CompressionMethod = ZipCompressionMethod.LZMA;
          // LZMA entries are marked as ending with an end-of-stream marker, since the size is not
          // known when the header is written.
          currentItemInfo.UsesLZMAEndOfStreamMarker = true;
          break;
        case CompressionMethod.PPMd:
          currentItemInfo.CompressionMethod = ZipCompressionMethod.PPMd;
          break;
        case CompressionMethod.Stored:
          currentItemInfo.CompressionMethod = ZipCompressionMethod.Stored;
          break;
        // Methods without a Zip mapping are rejected here, before any byte of the item reaches the
        // output.
        default:
          string methodFullName = null;

          methodFullName = Enum.GetName( typeof( CompressionMethod ), compressionMethod );

          string msg = string.Format( "Compression method '{0}' is not supported by '{1}'",
            ( ( methodFullName != null ) ? methodFullName : compressionMethod.ToString() ),
            this.GetType() );

          throw new ZipWriterException( msg );
      }
    }

    /// <summary>
    /// Each call returns a new ItemDataStreamWriter bound to this writer.
    /// </summary>
    public Stream GetItemDataStream()
    {
      return new ItemDataStreamWriter( this );
    }


    public long WriteItemData( Stream itemData )
    {
      return this.WriteItemData( itemData, 8192 );
    }

    public long WriteItemData( Stream itemData, int bufferSize )
    {
      byte[] buffer = new byte[ bufferSize ];
      return this.WriteItemData( itemData, buffer, 0, buffer.Length );
    }

    public long WriteItemData( Stream itemData, byte[] buffer )
    {
      if( buffer != null )
      {
        return this.WriteItemData( itemData, buffer, 0, buffer.Length );
      }

      return this.WriteItemData( itemData );
    }

    /// <summary>
    /// Reads until the source returns 0. The total is checked so that a stream longer than
    /// long.MaxValue throws instead of wrapping.
    /// </summary>
    public long WriteItemData( Stream itemData, byte[] buffer, int offset, int count )
    {
      int readCount;

      long totalReadCount = 0;

      while( ( readCount = itemData.Read( buffer, offset, count ) ) > 0 )
      {
        this.WriteItemData( buffer, offset, readCount );

        checked
        {
          totalReadCount += readCount;
        }
      }
      return totalReadCount;
    }

    public void WriteItemData( byte[] itemData )
    {
      this.WriteItemData( itemData, 0, itemData.Length );
    }

    public void WriteItemData( byte[] buffer, int offset, int count )
    {
      if( m_itemInfoList == null )
        throw new ObjectDisposedException( "ZipWriter" );

      // A null buffer or a non-positive count is ignored silently and does not advance the state
      // machine.
      if( ( buffer == null ) || ( count <= 0 ) )
        return;


      // The first data write is what emits the local header and builds the compression and
      // encryption stream chain for the item (a queued item builds its own).
      if( m_zipWriterState == ZipWriterState.WRITE_LOCAL_HEADER )
      {
        // Folder entries must stay empty. Even an empty write is rejected only when count is
        // positive, because the earlier return comes first.
        if( m_currentItemInfo.IsFolder )
          throw new ZipWriterException( "A folder item cannot have any data." );

        this.PrepareWriteDataState();

        if( m_multiThreadManager == null )
          this.InitializeZipWriter( m_currentItemInfo );
      }

      if( m_zipWriterState != ZipWriterState.WRITE_DATA )
        throw new InvalidOperationException( "You must call WriteItemLocalHeader() before calling WriteItemData()." );


      if( m_multiThreadManager == null )
      {
        // The cast is safe because count is positive here. The size is accumulated before
        // compression and is used for the data descriptor and progress events.
        m_uncompressedSize += ( uint )count;

        m_zipWriterStream.Write( buffer, offset, count );

        this.OnByteProgression( ( long )m_uncompressedSize );
      }
      else
      {
        // When a MultiThreadManager is assigned, the bytes are written to the output unchanged.
        // Compression for the item was done through the streams built in MultiThreadItem.Setup.
        m_innerStream.Write( buffer, offset, count );
      }
    }

    private void PrepareWriteDataState()
    {
      // Write the local header
      m_innerStream.Flush();
      m_currentItemInfo.LocalHeaderOffset = m_innerStream.Position;

      try
      {
        // We don't want to flush this stream so we use its real type to get at the buffer.
        MemoryStream headerStream = ( MemoryStream )m_headerWriter.BaseStream;

        long initialPosition = headerStream.Position;
        m_currentItemInfo.WriteLocalHeader( m_headerWriter, m_textData, ReaderWriterItemInfo.AvailableExtraHeaders );


        byte[] outputBuffer;
        int outputOffset = 0;
        outputBuffer = headerStream.GetBuffer();
        checked
        {
          int bytesToWrite = ( int ) ( headerStream.Position - initialPosition );

          m_innerStream.Write( outputBuffer, outputOffset, bytesToWrite );
        }
      }
      finally
      {
        // Time to reset our stream position for future header writes.
        m_headerWriter.BaseStream.Position = 0;
      }

      this.AddItem( m_currentItemInfo );

      // Everything written after this position belongs to the item's data. WriteItemDataDescriptor
      // derives the compressed size from it.
      m_streamPositionBeforeCompression = m_innerStream.Position;
      m_zipWriterState = ZipWriterState.WRITE_DATA;
    }

    /// <summary>
    /// Closes the Zip file and its inner streams. Must be called when no more files need to be added to the archive.
    /// </summary>
    public void CloseZipFile()
    {
      this.CloseZipFile( null );
    }

    /// <summary>
    /// Closes the Zip file and its inner streams. Must be called when no more files need to be added to the archive.
    /// </summary>
    /// <param name="endHeader">The ZipEndHeader object that will be written as end header(comment length and comment).</param>
    public void CloseZipFile( ZipEndHeader endHeader )
    {
      if( m_zipFileClosed )
        return;

      if( endHeader == null )
        endHeader = new ZipEndHeader();

      // Queued items are processed to completion first so that all of them are in the item list
      // before the central directory is written.
      if( m_multiThreadManager != null )
        m_multiThreadManager.ProcessItems( true );

      this.WriteItemLocalHeader( null );

      m_zipWriterState = ZipWriterState.WRITE_CENTRAL_DIRECTORY;

      this.WriteCentralHeader();

      if( m_allowZip64 )
      {
        ulong endOffset = this.WriteZip64EndHeader();
        this.WriteZip64EndHeaderLocator( endOffset );
      }

      this.WriteZipEndHeader( endHeader );

      this.CloseInnerStreams();

      // The list is cleared but not nulled, so the object still counts as not disposed after
      // closing.
      m_itemInfoList.Clear();

      m_zipFileClosed = true;
    }

    public void QueueItem( ZipItemLocalHeader zipItemLocalHeader, ZipItemDataProvider zipItemDataProvider )
    {
      this.QueueItem( zipItemLocalHeader, null, zipItemDataProvider );
    }

    public void QueueItem( ZipItemLocalHeader zipItemLocalHeader, object userData, ZipItemDataProvider zipItemDataProvider )
    {
      if( m_itemInfoList == null )
        throw new ObjectDisposedException( "ZipWriter" );

      if( m_multiThreadManager == null )
        throw new InvalidOperationException( "QueueItem() can only be called when a MultiThreadManager object has been assigned to ZipWriter. Set the MultiThreadManager property to enable this method." );

      // The header is cloned by MultiThreadItem, so later changes the caller makes to
      // zipItemLocalHeader do not affect the queued item.
      MultiThreadItem item = new MultiThreadItem( this, zipItemLocalHeader, userData, zipItemDataProvider );
      m_multiThreadManager.QueueItem( item );

      // Passing false lets the manager process what it can without forcing every queued item to
      // finish. CloseZipFile passes true to force them.
      m_multiThreadManager.ProcessItems( false );
    }

    ~ZipWriter()
    {
      // Note: This finalizer is only needed to close/dispose the streams if the user forgets to call CloseZipFile()/Dispose().
      this.Dispose( false );
    }

    ///<summary>
    ///Releases the unmanaged resources used by the ZipWriter.
    ///</summary>
    public void Dispose()
    {
      this.Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// A null m_itemInfoList marks the object as disposed; the public methods test it and throw
    /// ObjectDisposedException. On the finalizer path only the references are dropped, and no
    /// stream is touched.
    /// </summary>
    protected virtual void Dispose( bool explicitDispose )
    {
      if( m_itemInfoList != null )
      {
        if( explicitDispose )
        {
          try
          {
            // Errors while finishing the archive are swallowed, so Dispose never throws from here.
            this.CloseZipFile();
          }
          catch
          {
          }

          if( m_closeOutputStream )
          {
            try
            {
              m_innerStream.Close();
            }
            catch
            {
            }
          }
        }

        m_multiThreadManager = null;
        m_zipWriterStream = null;
        m_compressedStream = null;
        m_checksumStream = null;
        m_currentZipItemLocalHeader = null;
        m_currentItemInfo = null;
        m_encryptionPassword = null;
        m_itemInfoList = null;
      }
    }

    public ZipWriter( System.IO.Stream outputStream )
      : this( outputStream, false, false )
    {
    }

    public ZipWriter( System.IO.Stream outputStream, bool allowZip64Extensions )
      : this( outputStream, allowZip64Extensions, false )
    {
    }

    /// <summary>
    /// A null stream is rejected before any field is set.
    /// </summary>
    public ZipWriter( System.IO.Stream outputStream, bool allowZip64Extensions, bool allowOutputStreamClosure )
    {
      if( outputStream == null )
      {
        throw new ArgumentNullException( "innerStream" );
      }

      Licenser.VerifyLicense();

      m_originalOutputStream = outputStream;
      // Offsets are read from Position throughout. A non-seekable stream, or Stream.Null, is
      // wrapped in PositionedStream to supply one, while OutputStream still returns the stream
      // that was passed in.
      if( ( !outputStream.CanSeek ) || outputStream.Equals( Stream.Null ) )
      {
        outputStream = new PositionedStream( outputStream );
      }
      m_innerStream = outputStream;

      m_itemInfoList = new List<ReaderWriterItemInfo>();
      m_uncompressedSize = 0;
      m_centralDirectorySize = 0;

      m_zipWriterState = ZipWriterState.ACQUIRE_LOCAL_HEADER;
      m_allowZip64 = allowZip64Extensions;
      m_closeOutputStream = allowOutputStreamClosure;
      m_rfc2898DeriveBytesManager = new Rfc2898DeriveBytesManager();

      m_textData = new ItemHeader.TransientData();

      // A fixed 64 KB buffer holds one header at a time. Every header write resets its position to
      // 0 afterwards.
      var memoryStream = new MemoryStream( new byte[ 65536 ], 0, 65536, true, true );
      m_headerWriter = new BinaryWriter( memoryStream, Encoding.UTF8 );
    }

    internal void CloseInnerStreams()
    {
      try
      {
        if( m_zipWriterStream != null )
        {
          m_zipWriterStream.Close();
        }
      }
      catch
      {
      }

      m_zipWriterStream = null; //use m_innerStream.Close() instead
      m_compressedStream = null; //use m_innerStream.Close() instead
      m_checksumStream = null; //use m_innerStream.Close() instead

      //We have to close inner streams explicitly because m_innerStream must be flushed before writing central header, file header and end header
      //Otherwise if m_innerStream is something we can write to without flushing, we would be correct.
      //Dispose is equal to Close but Close is more human friendly.
      try
      {
        if( m_innerStream != null )
        {
          m_innerStream.Flush();
        }
      }
      catch
      {
      }
    }

    internal void InitializeZipWriter( ReaderWriterItemInfo itemInfo )
    {
      this.InitializeZipWriter( itemInfo, m_innerStream, m_compressionMethod, m_compressionLevel, m_encryptionPassword, out m_compressedStream, out m_checksumStream, out m_zipWriterStream );
    }

    internal void InitializeZipWriter( ReaderWriterItemInfo itemInfo, Stream outputStream, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, out CompressedStream compressedStream, out ChecksumStream checksumStream, out Stream zipWriterStream )
    {
      // The chain is built from the output inward: output, TransientStream, optional encryption,
      // compression, then optional CRC. Data written to zipWriterStream is checksummed before
      // compression, so the CRC covers the uncompressed bytes.
      Stream encryptionStream = new TransientStream( outputStream );

      if( !string.IsNullOrEmpty( encryptionPassword ) )
      {
        switch( itemInfo.EncryptionMethod )
        {
          case EncryptionMethod.Compatible:
            ushort time, date;

            // The item has a data descriptor, so the ZipCrypto check value is the DOS time of
            // its last modification (its high byte), not the CRC.
            Dates.ToDosDateTime( itemInfo.LastModifiedDateTime, out time, out date );

            encryptionStream = new ZCryptStream( encryptionStream, encryptionPassword, m_defaultPasswordTextEncoding, time, true, true );
            break;
          case EncryptionMethod.WinZipAes:
            encryptionStream = new AesEncryptionStream( encryptionStream, m_aesAlgorithmManager, m_rfc2898DeriveBytesManager, encryptionPassword, m_defaultPasswordTextEncoding, itemInfo.EncryptionStrength, true );
            break;
          default:
            string methodFullName = null;

            methodFullName = Enum.GetName( typeof( EncryptionMethod ), itemInfo.EncryptionMethod );

            string msg = string.Format( "Encryption method '{0}' is not supported by '{1}'",
              ( ( methodFullName != null ) ? methodFullName : itemInfo.EncryptionMethod.ToString() ),
              this.GetType() );

            throw new ZipWriterException( msg );
        }
      }

      if( compressionMethod == CompressionMethod.LZMA )
      {
        // LZMA gets its own compressor built with the zip header type, as the archive code reads
        // it. Every other method goes through the generic CompressedStream constructor.
        compressedStream = new CompressedStream( encryptionStream, CompressorFactory.CreateLzmaCompressor( compressionLevel, LZMAHeaderType.Zip ) );
      }
      else
      {
        compressedStream = new CompressedStream( encryptionStream, compressionMethod, compressionLevel );
      }


      // AES encrypted stream has its own checksum
      if( itemInfo.Encrypted && itemInfo.EncryptionMethod == EncryptionMethod.WinZipAes )
      {
        checksumStream = null;
        zipWriterStream = compressedStream;
      }
      else
      {
        checksumStream = new ChecksumStream( compressedStream, ChecksumType.CRC32 );

        zipWriterStream = checksumStream;
      }
    }

    internal void WriteItemDataDescriptor( ReaderWriterItemInfo itemInfo )
    {
      // In single-threaded mode, closing the outermost stream flushes the compressor and the
      // encryption trailer into the output before the size is measured. In multi-threaded mode the
      // item closes its own streams in ProcessEnded.
      if( m_multiThreadManager == null )
      {
        m_zipWriterStream.Close();
        m_zipWriterStream = null;
      }

      // The size is the byte delta since the data began. Example: data started at 1000 and
      // Position is now 1500, so the compressed size is 500, which includes any encryption
      // overhead.
      m_compressedSize = ( ulong )( m_innerStream.Position - m_streamPositionBeforeCompression );

      itemInfo.CompressedSizeUnsigned = m_compressedSize;
      itemInfo.UncompressedSizeUnsigned = m_uncompressedSize;

      if( m_checksumStream != null )
      {
        itemInfo.Crc32 = ( uint )m_checksumStream.Checksum;
      }

      m_zipWriterState = ZipWriterState.WRITE_DATA_DESCRIPTOR;
      // 0xFFFFFFFF is the value that signals Zip64 in the standard fields, so any value reaching
      // it needs Zip64, not just values above it.
      if( !m_allowZip64 )
      {
        if( itemInfo.CompressedSizeUnsigned >= 0xFFFFFFFF ||//
          itemInfo.UncompressedSizeUnsigned >= 0xFFFFFFFF ||//
          itemInfo.LocalHeaderOffsetUnsigned >= 0xFFFFFFFF )
        {
          string msg = string.Format( "The current item requires the Zip64 format extensions but they have been disabled. C:{0:X8}, U:{1:X8}, O:{2:X8}"
            , itemInfo.CompressedSizeUnsigned
            , itemInfo.UncompressedSizeUnsigned
            , itemInfo.LocalHeaderOffsetUnsigned );

          throw new ZipWriterException( msg );
        }
      }
      var dataDescriptor = itemInfo.WriteDescriptorHeader();

      m_innerStream.Write( dataDescriptor, 0, dataDescriptor.Length );
    }

    internal void WriteCentralHeader()
    {
      // The central directory starts at the current position, right after the last item's data
      // descriptor.
      m_centralDirectoryOffset = ( ulong )m_innerStream.Position;
      m_centralDirectorySize = 0;
      if( !m_allowZip64 && m_centralDirectoryOffset >= 0xFFFFFFFF )
      {
        string msg = string.Format( "The archive's central directory location requires the Zip64 format extensions but they have been disabled. O:{0:X8}"
          , m_centralDirectoryOffset );
        throw new ZipWriterException( msg );
      }

      foreach( ReaderWriterItemInfo h in m_itemInfoList )
      {
        try
        {
          // We don't want to flush this stream so we use its real type to get at the buffer.
          MemoryStream headerStream = ( MemoryStream )m_headerWriter.BaseStream;
          long initialPosition = headerStream.Position;

          h.WriteCentralHeader( m_headerWriter, m_textData, ReaderWriterItemInfo.AvailableExtraHeaders );
          int outputOffset = 0;
          byte[] outputBuffer;
          outputBuffer = headerStream.GetBuffer();
          checked
          {
            int bytesToWrite = ( int ) ( headerStream.Position - initialPosition );

            m_innerStream.Write( outputBuffer, outputOffset, bytesToWrite );
            // The size is the sum of the bytes written for every central header and is used by
            // both end records.
            m_centralDirectorySize += ( ulong )bytesToWrite;
          }
        }
        catch( Exception e )
        {
          // Any failure while writing a header is wrapped. The finally block still resets the
          // header buffer for the next item.
          throw new ZipWriterException( "Error while writing central header.", e );
        }
        finally
        {
          m_headerWriter.BaseStream.Position = 0;
        }
      }

      if( !m_allowZip64 && m_centralDirectorySize >= 0xFFFFFFFF )
      {
        string msg = string.Format( "The archive's central directory size requires the Zip64 format extensions but they have been disabled. S:{0:X8}"
          , m_centralDirectorySize );
        throw new ZipWriterException( msg );
      }
    }

    internal void WriteZip64EndHeaderLocator( ulong zip64EndHeaderOffset )
    {
      byte[] data = null;
      // The locator is 20 bytes: signature 4, disk 4, record offset 8, disk count 4. It must
      // directly follow the Zip64 end record.
      using( MemoryStream locatorStream = new MemoryStream() )
      {
        BinaryWriter writer = new BinaryWriter( locatorStream );
        try
        {
          writer.Write( EndHeader.Zip64LocatorSignature ); //Zip64 end of central directory locator signature
          writer.Write( ( uint )0 );// Number of the disk with the start of the zip64 end of central directory 
          writer.Write( zip64EndHeaderOffset );//Relative offset of the zip64 end of central directory record 
          writer.Write( ( uint )1 ); // Number of disks
        }
        finally
        {
          writer.Close();
        }
        data = locatorStream.ToArray();
      }

      m_innerStream.Write( data, 0, data.Length );
    }

    internal ulong WriteZip64EndHeader()
    {
      byte[] data = null;
      ulong endOffset = 0;

      using( MemoryStream recordStream = new MemoryStream() )
      {
        BinaryWriter writer = new BinaryWriter( recordStream );
        try
        {
          // The record's own offset is captured before it is written, so the locator can point
          // back to it.
          endOffset = ( ulong )m_innerStream.Position;
          writer.Write( EndHeader.Zip64EndHeaderSignature ); //Zip64 end of central directory record signature
          // 44 excludes the signature and this size field itself: 2+2+4+4+8+8+8+8 = 44 bytes
          // follow.
          writer.Write( ( ulong )44 ); // Size of zip64 end of central directory record
          writer.Write( ( ushort )ZipVersionField.VerZip64 ); // Version made by
          writer.Write( ( ushort )ZipVersionField.VerZip64 ); // Version needed to extract
          writer.Write( ( uint )0 ); // Number of this disk
          writer.Write( ( uint )0 ); // Number of the disk with the start of the central directory 
          writer.Write( ( ulong )m_itemInfoList.Count ); // Total number of entries in the central directory on this disk
          writer.Write( ( ulong )m_itemInfoList.Count ); // Total number of entries in the central directory of all disks
          writer.Write( m_centralDirectorySize ); // Size of the central directory
          writer.Write( m_centralDirectoryOffset ); // Offset of start of central directory with respect to the starting disk number
        }
        finally
        {
          writer.Close();
        }
        data = recordStream.ToArray();
      }

      m_innerStream.Write( data, 0, data.Length );

      return endOffset;
    }

    internal void WriteZipEndHeader( ZipEndHeader endHeader )
    {
      byte[] data = null;

      using( MemoryStream recordStream = new MemoryStream() )
      {
        BinaryWriter writer = new BinaryWriter( recordStream );
        try
        {
          writer.Write( EndHeader.EndHeaderSignature );//End of central directory signature
          writer.Write( ( ushort )0 ); // number of this disk
          writer.Write( ( ushort )0 ); // number of the disk with the start of the central directory 
          // The 16- and 32-bit fields are passed through SafeUInt16 and SafeUInt32 because with
          // Zip64 the real values live in the Zip64 record.
          writer.Write( ItemHeader.SafeUInt16( m_itemInfoList.Count ) ); // total number of entries in the central directory on this disk
          writer.Write( ItemHeader.SafeUInt16( m_itemInfoList.Count ) ); // total number of entries in the central directory of all disks
          writer.Write( ItemHeader.SafeUInt32( m_centralDirectorySize ) );
          writer.Write( ItemHeader.SafeUInt32( m_centralDirectoryOffset ) );
          writer.Write( endHeader.m_zipCommentLength ); //zip structure length (should be zero for strict zip files) 

          // The comment bytes are written only when the stored length is positive. The length
          // is the comment's byte count in the same encoding (ZipEndHeader.Comment).
          if( endHeader.m_zipCommentLength > 0 )
          {
            Encoding encoding = Encoding.Default;

            writer.Write( encoding.GetBytes( endHeader.m_zipComment ) );//zip comment
          }
        }
        finally
        {
          writer.Close();
        }
        data = recordStream.ToArray();
      }

      m_innerStream.Write( data, 0, data.Length );

      m_currentItemInfo = null;
    }


    internal void OnByteProgression( long totalProcessed )
    {
      if( this.ByteProgression != null )
      {
        ZipWriterByteProgressionEventArgs e = new ZipWriterByteProgressionEventArgs( m_currentZipItemLocalHeader, totalProcessed );

        ByteProgression( this, e );
        e = null;
      }
    }

    private void AddItem( ReaderWriterItemInfo item )
    {
      m_itemInfoList.Add( item );

      // 0xFFFF is the marker value for the 16-bit entry count, so reaching it without Zip64 is
      // rejected. The item has already been added to the list when this throws.
      if( !m_allowZip64 && m_itemInfoList.Count >= 0xFFFF )
      {
        string msg = string.Format( "The number of items in the archive requires the Zip64 format extensions but they have been disabled. C:{0:X8}"
          , m_itemInfoList.Count );
        throw new ZipWriterException( msg );
      }
    }

    /// <summary>
    ///  Occurs as each byte of data is read and written to the stream.
    /// </summary>
    public event EventHandler<ZipWriterByteProgressionEventArgs> ByteProgression;

    ZipWriterState m_zipWriterState;

    CompressionMethod m_compressionMethod = CompressionMethod.Deflated64;
    CompressionLevel m_compressionLevel = CompressionLevel.Normal;

    EncryptionMethod m_encryptionMethod = EncryptionMethod.Compatible;

    Stream m_originalOutputStream;
    Stream m_innerStream;
    bool m_closeOutputStream;
    string m_encryptionPassword;

    ulong m_uncompressedSize;
    ulong m_compressedSize;
    long m_streamPositionBeforeCompression;

    CompressedStream m_compressedStream;
    ChecksumStream m_checksumStream;
    Stream m_zipWriterStream;

    List<ReaderWriterItemInfo> m_itemInfoList;

    ulong m_centralDirectoryOffset;
    ulong m_centralDirectorySize;

    ZipItemLocalHeader m_currentZipItemLocalHeader;
    ReaderWriterItemInfo m_currentItemInfo;

    bool m_zipFileClosed;

    bool m_allowZip64;
    bool m_allowUncompressedData;
    TextEncoding m_textEncoding;
    IAesAlgorithmManager m_aesAlgorithmManager;
    Rfc2898DeriveBytesManager m_rfc2898DeriveBytesManager;

    bool m_useLocalMachineOEMCodePageForFilenames;
    byte m_unknownCharacterFallbackConversion;
    bool m_useUnsafeCompressionMethodVersions;

    ItemHeader.TransientData m_textData;

    BinaryWriter m_headerWriter;

    Encoding m_defaultPasswordTextEncoding;

    ZipWriterMultiThreadManager m_multiThreadManager;

    /// <summary>
    /// Carries one queued item through the MultiThreadManager. It keeps its own copies of the
    /// compression state so that Setup can run apart from the writer's single current item.
    /// </summary>
    internal class MultiThreadItem : IMultiThreadItem, IMultiThreadWriteItemData
    {
      public MultiThreadItem( ZipWriter zipWriter, ZipItemLocalHeader zipItemLocalHeader, object userData, ZipItemDataProvider zipItemDataProvider )
      {
        m_zipWriter = zipWriter;
        m_zipItemDataProvider = zipItemDataProvider;
        m_userData = userData;
        m_zipItemLocalHeader = zipItemLocalHeader.Clone();
      }

      public string DisplayName
      {
        get
        {
          return m_zipItemLocalHeader.FileName;
        }
      }

      public string SourceName
      {
        get
        {
          return m_zipItemLocalHeader.FileName + ":source";
        }
      }

      public string DestinationName
      {
        get
        {
          return m_zipItemLocalHeader.FileName + ":destination";
        }
      }

      public Exception Exception
      {
        get
        {
          return m_exception;
        }
        set
        {
          m_exception = value;
        }
      }

      public bool Aborted
      {
        get
        {
          return this.AbortedInternal;
        }
        set
        {
          this.AbortedInternal = value;
        }
      }

      /// <summary>
      /// PPMd items are reported as not processable by this item type.
      /// </summary>
      public bool CanBeProcessed()
      {
        return ( m_zipItemLocalHeader.CompressionMethod != CompressionMethod.PPMd );
      }

      /// <summary>
      /// Compresses into the stream supplied by the manager rather than the archive output. The
      /// writer's shared fields are left alone here.
      /// </summary>
      public void Setup( System.IO.Stream outputStream )
      {
        m_zipWriter.PrepareCompressionParameters( m_zipItemLocalHeader
          , out m_currentZipItemLocalHeader
          , out m_compressionMethod
          , out m_compressionLevel
          , out m_encryptionMethod
          , out m_encryptionPassword
          , out m_currentItemInfo
          , out m_compressedSize
          , out m_uncompressedSize );

        m_outputStream = outputStream;
      }

      public void Process( out Exception exception )
      {
        exception = null;

        try
        {
          // The provider is called repeatedly until it returns true. Each call may write data
          // through this object.
          do
          {
          }
          while( !m_zipItemDataProvider( m_zipItemLocalHeader, ref m_userData, this ) );
        }
        catch( System.Exception e )
        {
          exception = e;
        }
      }

      /// <summary>
      /// Closing flushes the compressor and any encryption trailer into the output stream passed to
      /// Setup.
      /// </summary>
      public void ProcessEnded( Exception exception )
      {
        if( m_zipWriterStream != null )
        {
          m_zipWriterStream.Close();
          m_zipWriterStream = null;
        }
      }

      public void WriteItemData( byte[] buffer, int offset, int count )
      {
        // As in ZipWriter.WriteItemData, a non-positive count is ignored.
        if( count <= 0 )
          return;

        // Only the uncompressed count is tracked here. Complete copies it to the writer, because
        // the data descriptor reads the writer's field.
        m_uncompressedSize += ( uint )count;

        // The streams are built with the first data, so an item with none writes no byte and is
        // written as an empty Stored entry.
        if( m_zipWriterStream == null )
        {
          m_zipWriter.InitializeZipWriter( m_currentItemInfo
            , m_outputStream
            , m_compressionMethod
            , m_compressionLevel
            , m_encryptionPassword
            , out m_compressedStream
            , out m_checksumStream
            , out m_zipWriterStream );
        }

        m_zipWriterStream.Write( buffer, offset, count );
      }

      public long WriteItemData( Stream itemData )
      {
        return this.WriteItemData( itemData, 8192 );
      }

      public long WriteItemData( Stream itemData, int bufferSize )
      {
        byte[] buffer = new byte[ bufferSize ];
        return this.WriteItemData( itemData, buffer, 0, buffer.Length );
      }

      public long WriteItemData( Stream itemData, byte[] buffer )
      {
        if( buffer != null )
        {
          return this.WriteItemData( itemData, buffer, 0, buffer.Length );
        }

        return this.WriteItemData( itemData );
      }

      public long WriteItemData( Stream itemData, byte[] buffer, int offset, int count )
      {
        int readCount;

        long totalReadCount = 0;

        while( ( readCount = itemData.Read( buffer, offset, count ) ) > 0 )
        {
          this.WriteItemData( buffer, offset, readCount );

          checked
          {
            totalReadCount += readCount;
          }
        }
        return totalReadCount;
      }

      public void WriteItemData( byte[] itemData )
      {
        this.WriteItemData( itemData, 0, itemData.Length );
      }

      /// <summary>
      /// Makes this item the writer's current one; its local header goes into the real archive with
      /// the first byte. The returned stream writes through the writer's multi-threaded path, which
      /// passes bytes through unchanged.
      /// </summary>
      public Stream OpenPhysicalDestination()
      {
        m_zipWriter.WriteItemLocalHeaderInternal( m_zipItemLocalHeader );

        return m_zipWriter.GetItemDataStream();
      }

      public MultiThreadExceptionAction OnException( Exception exception )
      {
        return MultiThreadExceptionAction.NotHandled;
      }

      /// <summary>
      /// Background exceptions are rethrown here, wrapped. On success the pending item is finished
      /// through the public method, which accepts a null header even when a manager is assigned.
      /// </summary>
      public void Complete( bool success, Exception exception )
      {
        if( exception != null )
        {
          throw new ZipWriterException( "An exception was thrown in a background thread. See the InnerException(s) for details", exception );
        }

        // This item's checksum stream is installed on the writer, so the descriptor reads its CRC.
        m_zipWriter.m_uncompressedSize = m_uncompressedSize;
        m_zipWriter.m_checksumStream = m_checksumStream;
        m_zipWriter.WriteItemLocalHeader( null );
      }

      public void Reset()
      {
        m_exception = null;
      }

      ZipWriter m_zipWriter;
      ZipItemLocalHeader m_zipItemLocalHeader;
      ZipItemDataProvider m_zipItemDataProvider;
      object m_userData;
      Exception m_exception;
      /// <summary>
      /// This field is volatile because Aborted can be set and read from different threads.
      /// </summary>
      volatile protected bool AbortedInternal;

      ZipItemLocalHeader m_currentZipItemLocalHeader;
      CompressionMethod m_compressionMethod;
      CompressionLevel m_compressionLevel;
      EncryptionMethod m_encryptionMethod;
      string m_encryptionPassword;
      ReaderWriterItemInfo m_currentItemInfo;

      ulong m_compressedSize;
      ulong m_uncompressedSize;

      CompressedStream m_compressedStream;
      ChecksumStream m_checksumStream;
      Stream m_zipWriterStream;
      Stream m_outputStream;
    }
  }
}
