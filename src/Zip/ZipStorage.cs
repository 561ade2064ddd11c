using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using Xceed.FileSystem;
using Xceed.Utils.Files;
using Xceed.Utils.Storage;
using Xceed.Zip.Sfx;

using Path = Xceed.Utils.Paths.Path;

namespace Xceed.Zip
{
  /// <summary>
  /// The zip storage of a handler. It reads the entries from the end records and the central
  /// directory (after a prefix too), and Update writes the zip file anew in a working file that is
  /// then committed over it: the entries whose data didn't change are copied raw, the new ones come
  /// from their slave storages, and the central directory and end records follow. A split or
  /// spanned archive has one file a disk: the zip file is the last one, the others are the parts
  /// named by the SplitNameFormat beside it, and Update writes one working file a part.
  /// </summary>
  internal class ZipStorage : Xceed.Utils.Storage.Storage
  {
    public ZipStorage( ZipHandler handler, AbstractFile zipFile )
      : base( handler, zipFile )
    {
      m_zipHandler = handler;
    }

    #region Public Properties

    public string Comment
    {
      get { return Encoding.Default.GetString( m_rawComment ); }
      set { m_rawComment = Encoding.Default.GetBytes( ( value == null ) ? string.Empty : value ); }
    }

    public override ulong SplitSize
    {
      get { return this.CanUpdateInPlace ? 0 : m_zipHandler.SplitSize; }
    }

    public override bool AllowSpanning
    {
      get { return !this.CanUpdateInPlace && m_zipHandler.AllowSpanning; }
    }

    public override uint CurrentDiskNumber
    {
      get { return m_currentDiskNumber; }
    }

    public override uint LastDiskNumber
    {
      get { return m_lastDiskNumber; }
    }

    public override bool IsOnLastDisk
    {
      get { return ( m_currentDiskNumber == m_lastDiskNumber ); }
    }

    /// <summary>
    /// The number of disks is known once read, and not while the archive is written.
    /// </summary>
    public override bool HaveLastDiskNumber
    {
      get { return ( m_parts == null ); }
    }

    #endregion

    #region Disks

    /// <summary>
    /// Reading, the disk's file is the zip file for the last disk, else the part named by the
    /// SplitNameFormat (or by the other format, when only that part is there). Writing, each disk
    /// goes to a working file that Update commits over its part once the archive is complete.
    /// The DiskRequired handler can point either at another file.
    /// </summary>
    public override void DoChangeDisk( FileSystemEventsSession session, ref uint diskNumber, Xceed.Utils.Storage.DiskRequiredReason reason, ref AbstractFile storageFile )
    {
      SplitNameFormat format = m_zipHandler.SplitNameFormat;

      if( m_parts == null )
      {
        AbstractFile file = m_zipHandler.MainFile;

        if( diskNumber != m_lastDiskNumber )
          file = this.FindPartFile( diskNumber, format );

        storageFile = this.RequireDisk( session, diskNumber, reason, file );
      }
      else
      {
        // A disk left empty is asked for again: its part is made anew.
        if( diskNumber < m_parts.Count )
        {
          m_parts[ ( int )diskNumber ].Dispose();
          m_parts.RemoveAt( ( int )diskNumber );
        }

        CommitFile part = m_zipHandler.CreateNewCommitFile( this.RequireDisk( session, diskNumber, reason, this.GetPartFile( diskNumber, format ) ), m_zipHandler.TempFolder );

        m_parts.Add( part );
        storageFile = part.WorkingFile;
      }

      m_currentDiskNumber = diskNumber;
    }

    #endregion

    #region Reading

    public override void ReadItems( FileSystemEventsSession session, Stream stream )
    {
      ZipEventsSession zipSession = session as ZipEventsSession;
      Stream diskStream = stream;
      uint streamDisk = 0;

      try
      {
        EndHeader endHeader = EndHeader.Read( stream );

        if( endHeader == null )
          throw new InvalidDataException( "The end of central directory record can't be found: the file is not a zip file." );

        // The zip file is the last disk.
        m_lastDiskNumber = endHeader.DiskNumber;
        m_currentDiskNumber = endHeader.DiskNumber;
        streamDisk = endHeader.DiskNumber;

        // The offsets read leave out a prefix that was put in front of the zip data afterwards.
        long offsetAdjustment = endHeader.PrefixSize;

        m_rawComment = endHeader.RawComment;
        m_prefixSize = ( endHeader.CentralDiskNumber == 0 ) ? endHeader.CentralDirectoryOffset : long.MaxValue;

        byte[] directory = new byte[ checked( ( int )endHeader.CentralDirectorySize ) ];

        diskStream = this.OpenDisk( session, diskStream, ref streamDisk, endHeader.CentralDiskNumber, endHeader.CentralDirectoryOffset );
        EndHeader.ReadFully( diskStream, directory, directory.Length );

        MemoryStream centralStream = new MemoryStream( directory, false );
        ulong total = endHeader.CentralHeadersTotal;

        for( ulong index = 0; index < total; index++ )
        {
          ItemHeader header = new ItemHeader( string.Empty );

          header.ReadCentralHeader( centralStream );

          string name = header.FullName.Replace( '/', Path.DirectorySeparatorChar ).Replace( '\\', Path.DirectorySeparatorChar );

          header.FullName = Path.DirectorySeparatorString + name.TrimStart( Path.DirectorySeparatorChar );

          // The local header gives the entry's header length; its data follows.
          long offset = offsetAdjustment + header.LocalHeaderOffset;
          ItemHeader localHeader = new ItemHeader( string.Empty );

          diskStream = this.OpenDisk( session, diskStream, ref streamDisk, header.LocalHeaderDisk, offset );

          StorageKey location = header.Location;

          location.DiskNumber = header.LocalHeaderDisk;
          location.Offset = offset;
          location.HeaderSize = localHeader.ReadLocalHeader( diskStream );
          location.DataSize = header.CompressedSize;
          location.TotalSize = location.HeaderSize + location.DataSize;

          // What stands before the first entry of the first disk is a prefix (a self-extractor),
          // kept by Update.
          if( location.DiskNumber == 0 )
            m_prefixSize = Math.Min( m_prefixSize, offset );

          // An entry named after the root holds nothing to list.
          if( header.FullName.Length > 1 )
          {
            this.AddStoredItem( header );
            this.Handler.AddItem( header );
          }

          if( zipSession != null )
          {
            zipSession.OnGatheringZipContentByteProgression( centralStream.Position, directory.Length );

            if( zipSession.WantsReadingZipItemProgression )
              zipSession.OnReadingZipItemProgression( this.CreateItem( header ), ( long )index + 1, ( long )total );
          }
        }

        if( m_prefixSize == long.MaxValue )
          m_prefixSize = 0;
      }
      catch( Exception exception )
      {
        if( !( ( exception is InvalidDataException ) || ( exception is EndOfStreamException ) || ( exception is OverflowException )
          || ( exception is ArgumentOutOfRangeException ) || ( exception is FileSystemInternalException ) ) )
          throw;

        throw new InvalidZipStructureException( "The zip file's structure is invalid.", this.StorageFile, exception );
      }
      finally
      {
        if( diskStream != stream )
          diskStream.Close();
      }
    }

    #endregion

    #region Update

    public override void Update( FileSystemEventsSession session )
    {
      ZipEventsSession zipSession = session as ZipEventsSession;
      List<ZipItemHandler> itemHandlers = new List<ZipItemHandler>();
      List<ZipItemHandler> otherItemHandlers = new List<ZipItemHandler>();

      foreach( StorageItemHandler storageItemHandler in this.Handler.ItemHandlers )
      {
        ZipItemHandler itemHandler = ( ZipItemHandler )storageItemHandler;

        if( itemHandler.IsRootFolder )
          continue;

        if( itemHandler.Exists && ( !itemHandler.IsFolder || itemHandler.FolderPersistent ) )
          itemHandlers.Add( itemHandler );
        else
          otherItemHandlers.Add( itemHandler );
      }

      this.Updating = true;

      try
      {
        // A changed password or compression rewrites the data first, in a slave storage.
        foreach( ZipItemHandler itemHandler in itemHandlers )
        {
          if( ( ( itemHandler.Item.State & StorageItemState.NeedRepack ) == StorageItemState.NeedRepack )
            && !itemHandler.IsFolder && ( itemHandler.Item.Location.Storage != null ) )
            ZipStorage.Repack( session, itemHandler );
        }
      }
      finally
      {
        this.Updating = false;
      }

      // Unchanged entries keep their order; new ones follow in the order they were written.
      Dictionary<Xceed.Utils.Storage.Storage, int> ranks = new Dictionary<Xceed.Utils.Storage.Storage, int>();

      ranks.Add( this, 0 );

      foreach( Xceed.Utils.Storage.Storage slave in this.SlaveStorages )
        ranks.Add( slave, ranks.Count );

      itemHandlers.Sort( delegate( ZipItemHandler left, ZipItemHandler right )
      {
        int leftRank;
        int rightRank;

        // An entry without data (a new folder or empty file) comes last.
        if( ( left.Item.Location.Storage == null ) || !ranks.TryGetValue( left.Item.Location.Storage, out leftRank ) )
          leftRank = int.MaxValue;

        if( ( right.Item.Location.Storage == null ) || !ranks.TryGetValue( right.Item.Location.Storage, out rightRank ) )
          rightRank = int.MaxValue;

        if( leftRank != rightRank )
          return leftRank.CompareTo( rightRank );

        int compare = left.Item.Location.Offset.CompareTo( right.Item.Location.Offset );

        return ( compare != 0 ) ? compare : string.CompareOrdinal( left.FullName, right.FullName );
      } );

      long[] offsets = new long[ itemHandlers.Count ];
      long[] headerSizes = new long[ itemHandlers.Count ];
      SfxPrefix sfxPrefix = m_zipHandler.SfxPrefix;
      long prefixSize = ( sfxPrefix != null ) ? sfxPrefix.Executable.Size : m_prefixSize;
      long allTotal = prefixSize;
      long allProcessed = 0;

      foreach( ZipItemHandler itemHandler in itemHandlers )
        allTotal += this.GetDataSize( itemHandler );

      // The disks are written to the working files of a storage of their own, since this one reads.
      ZipStorage target = new ZipStorage( m_zipHandler, m_zipHandler.MainFile );

      target.m_parts = new List<CommitFile>();

      try
      {
        target.ChangeDisk( session, 0, Xceed.Utils.Storage.DiskRequiredReason.Updating );

        Stream output = m_zipHandler.CreateNewStorageStream( session, target, target.OpenStorageFileForWriting(), true );
        Stream source = null;
        uint sourceDisk = 0;
        BinaryWriter headerWriter = null;
        ItemHeader.TransientData transientData = null;

        try
        {
          ISpannedStream spannedOutput = ( ISpannedStream )output;
          byte[] buffer = new byte[ 65536 ];

          // A prefix (a self-extractor) stays in front of the zip data, or the SfxPrefix's stub
          // takes its place; the offsets written count it, as the positions in the file.
          if( sfxPrefix != null )
          {
            using( Stream stub = sfxPrefix.Executable.OpenRead() )
              this.CopyData( zipSession, null, stub, output, buffer, prefixSize, ref allProcessed, allTotal );
          }
          else if( m_prefixSize > 0 )
          {
            source = this.OpenDisk( session, source, ref sourceDisk, 0, 0 );
            ( ( ISpannedStream )source ).Lock( m_prefixSize );
            this.CopyData( zipSession, null, source, output, buffer, m_prefixSize, ref allProcessed, allTotal );
          }

          headerWriter = m_zipHandler.ZipHeaderBinaryWriterCache.Obtain();
          transientData = m_zipHandler.TransientDataCache.Obtain();

          for( int index = 0; index < itemHandlers.Count; index++ )
          {
            ZipItemHandler itemHandler = itemHandlers[ index ];
            ItemHeader header = ( ItemHeader )itemHandler.Item;
            StorageKey location = header.Location;
            long dataSize = ( itemHandler.IsFolder || ( location.Storage == null ) ) ? 0 : location.DataSize;
            FileSystemItem item = null;

            if( ( zipSession != null ) && ( zipSession.WantsBuildingZipItemProgression || zipSession.WantsBuildingZipByteProgression ) )
              item = this.CreateItem( header );

            if( zipSession != null )
              zipSession.OnBuildingZipItemProgression( item, index + 1, itemHandlers.Count );

            if( ( header.CompressedSizeUnsigned >= 0xFFFFFFFF ) || ( header.UncompressedSizeUnsigned >= 0xFFFFFFFF ) )
              header.HasZip64ExtraHeader = true;

            // The local header is never split between two parts.
            headerWriter.BaseStream.Position = 0;
            header.WriteLocalHeader( headerWriter, transientData, ZipHandler.AvailableExtraHeaders );
            headerWriter.Flush();

            int headerLength = ( int )headerWriter.BaseStream.Position;

            // Where the header stands is known once written: a part too full for it moves it on.
            spannedOutput.WriteNoBreak( output, ( ( MemoryStream )headerWriter.BaseStream ).GetBuffer(), 0, headerLength );
            offsets[ index ] = output.Position - headerLength;
            headerSizes[ index ] = headerLength;
            header.LocalHeaderDisk = spannedOutput.DiskNumber;

            if( dataSize > 0 )
            {
              if( location.Storage == this )
              {
                source = this.OpenDisk( session, source, ref sourceDisk, location.DiskNumber, location.Offset + location.HeaderSize );
                ( ( ISpannedStream )source ).Lock( dataSize );
                this.CopyData( zipSession, item, source, output, buffer, dataSize, ref allProcessed, allTotal );
              }
              else
              {
                using( Stream slaveStream = location.Storage.OpenRead( session, header, null ) )
                {
                  this.CopyData( zipSession, item, slaveStream, output, buffer, dataSize, ref allProcessed, allTotal );
                }
              }
            }

            if( header.HasDescriptorHeader )
            {
              byte[] descriptor = header.WriteDescriptorHeader();

              spannedOutput.WriteNoBreak( output, descriptor, 0, descriptor.Length );
            }

            if( zipSession != null )
              zipSession.OnBuildingZipByteProgression( item, dataSize, dataSize, allProcessed, allTotal );
          }

          if( source != null )
          {
            source.Close();
            source = null;
          }

          EndHeader endHeader = new EndHeader();

          endHeader.RawComment = m_rawComment;

          // The central directory starts on the next part when this one is full, and no record of
          // it is split between two parts.
          ZipStorage.MoveToNextDisk( spannedOutput, output.Position, 1 );
          spannedOutput.AllowBreak = false;

          for( int index = 0; index < itemHandlers.Count; index++ )
          {
            ItemHeader header = ( ItemHeader )itemHandlers[ index ].Item;

            header.LocalHeaderOffset = offsets[ index ];
            itemHandlers[ index ].WriteCentralHeader( target, output, endHeader );
          }

          spannedOutput.AllowBreak = true;

          // The end records are never split: they go whole on the part that ends the archive,
          // which then holds no central record when they move on.
          MemoryStream endRecords = new MemoryStream();
          uint centralEndDisk = spannedOutput.DiskNumber;

          endHeader.Write( endRecords, true );
          ZipStorage.MoveToNextDisk( spannedOutput, output.Position, endRecords.Length );

          if( spannedOutput.DiskNumber != centralEndDisk )
            endHeader.CentralHeadersCurrentDisk = 0;

          endHeader.DiskNumber = spannedOutput.DiskNumber;
          endHeader.Write( output, true );
        }
        finally
        {
          m_zipHandler.ZipHeaderBinaryWriterCache.Release( headerWriter );
          m_zipHandler.TransientDataCache.Release( transientData );

          if( source != null )
            source.Close();

          output.Close();
        }

        // The last part is the zip file itself.
        target.m_parts[ target.m_parts.Count - 1 ].MatchingFile = m_zipHandler.MainFile;

        foreach( CommitFile part in target.m_parts )
          this.Commit( part );
      }
      finally
      {
        foreach( CommitFile part in target.m_parts )
          part.Dispose();
      }

      // The parts that the archive no longer has are deleted, named as reading finds them.
      for( uint diskNumber = target.m_currentDiskNumber; diskNumber < m_lastDiskNumber; diskNumber++ )
      {
        AbstractFile part = this.FindPartFile( diskNumber, m_zipHandler.SplitNameFormat );

        if( part.Exists )
          part.Delete();
      }

      m_lastDiskNumber = target.m_currentDiskNumber;
      m_currentDiskNumber = m_lastDiskNumber;
      m_prefixSize = prefixSize;
      this.StorageFile = m_zipHandler.MainFile;

      // The entries now stand where they were written.
      this.ClearStoredItems();

      for( int index = 0; index < itemHandlers.Count; index++ )
      {
        ItemHeader header = ( ItemHeader )itemHandlers[ index ].Item;
        StorageKey location = header.Location;
        location.DiskNumber = header.LocalHeaderDisk;
        location.Offset = offsets[ index ];
        location.HeaderSize = headerSizes[ index ];
        location.DataSize = ( location.Storage == null ) ? 0 : location.DataSize;
        location.TotalSize = location.HeaderSize + location.DataSize;
        header.State = StorageItemState.UpToDate;
        header.OriginalEncryptionKey = header.EncryptionKey;
        this.AddStoredItem( header );
      }

      foreach( ZipItemHandler itemHandler in otherItemHandlers )
      {
        StorageKey location = itemHandler.Item.Location;

        location.Storage = null;
        location.Offset = 0;
        location.HeaderSize = 0;
        location.DataSize = 0;
        location.TotalSize = 0;

        if( !itemHandler.Exists )
          itemHandler.Item.State = StorageItemState.Unassigned;
      }
    }

    #endregion

    #region Protected Methods

    protected override void OnItemWritten( StorageItem item, long dataSize )
    {
      ItemHeader header = ( ItemHeader )item;

      // An item with no data is written as an empty Stored entry, not encrypted, with zero sizes
      // and CRC, as ZipWriter writes it.
      if( header.UncompressedSize == 0 )
      {
        header.CompressionMethod = ZipCompressionMethod.Stored;
        header.CompressionLevel = Xceed.Compression.CompressionLevel.Normal;
        header.Encrypted = false;
        header.HasDescriptorHeader = false;
        header.Crc32 = 0;
        dataSize = 0;
        item.Location.DataSize = 0;
        item.Location.TotalSize = 0;
      }

      header.CompressedSize = dataSize;
      header.OriginalEncryptionKey = header.EncryptionKey;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Decrypts and decompresses the entry's data, then writes it anew with the entry's settings.
    /// </summary>
    private static void Repack( FileSystemEventsSession session, ZipItemHandler itemHandler )
    {
      using( Stream readStream = itemHandler.OpenRepackReadStream( session, null ) )
      using( Stream storageStream = itemHandler.OpenRepackWriteStream( session, null ) )
      {
        using( Stream writeStream = itemHandler.PrepareRepackWriteStream( session, null, storageStream ) )
        {
          byte[] buffer = new byte[ 65536 ];
          int read;

          while( ( read = readStream.Read( buffer, 0, buffer.Length ) ) > 0 )
            writeStream.Write( buffer, 0, read );
        }
      }
    }

    private long GetDataSize( ZipItemHandler itemHandler )
    {
      StorageKey location = itemHandler.Item.Location;

      if( itemHandler.IsFolder || ( location.Storage == null ) )
        return 0;

      return location.DataSize;
    }

    /// <summary>
    /// Returns a stream at the position on the disk: the stream given, when it still stands on that
    /// disk, or a new one (the stream given is then closed).
    /// </summary>
    private Stream OpenDisk( FileSystemEventsSession session, Stream stream, ref uint streamDisk, uint diskNumber, long position )
    {
      if( ( stream == null ) || ( streamDisk != diskNumber ) || ( m_currentDiskNumber != diskNumber ) )
      {
        if( stream != null )
          stream.Close();

        if( m_currentDiskNumber != diskNumber )
          this.ChangeDisk( session, diskNumber, Xceed.Utils.Storage.DiskRequiredReason.Reading );

        stream = m_zipHandler.CreateNewStorageStream( session, this, this.OpenStorageFileForReading(), false );
        streamDisk = diskNumber;
      }

      stream.Position = position;
      return stream;
    }

    /// <summary>
    /// Moves the output on to the next part when count bytes from the position don't fit on this
    /// one.
    /// </summary>
    private static void MoveToNextDisk( ISpannedStream output, long position, long count )
    {
      ulong splitSize = output.Storage.SplitSize;

      if( ( splitSize > 0 ) && ( ( ulong )( position + count ) > splitSize ) )
        output.ChangeDisk( output.DiskNumber + 1, Xceed.Utils.Storage.DiskRequiredReason.SplitSizeReached );
    }

    /// <summary>
    /// The file of a disk before the last one, beside the zip file: the n-th part (from 1) of
    /// "a.zip" is "a.z0n", or "a.zip.00n" in the XceedZipActiveX format.
    /// </summary>
    private AbstractFile GetPartFile( uint diskNumber, SplitNameFormat format )
    {
      AbstractFile zipFile = m_zipHandler.MainFile;
      string name = ( format == SplitNameFormat.XceedZipActiveX )
        ? zipFile.Name + "." + ( diskNumber + 1 ).ToString( "000" )
        : Path.GetFileNameWithoutExtensionSimple( zipFile.Name ) + ".z" + ( diskNumber + 1 ).ToString( "00" );

      return zipFile.ParentFolder.GetFile( name );
    }

    /// <summary>
    /// The part named by the format, or by the other format when only that part is there.
    /// </summary>
    private AbstractFile FindPartFile( uint diskNumber, SplitNameFormat format )
    {
      AbstractFile file = this.GetPartFile( diskNumber, format );

      if( !file.Exists )
      {
        AbstractFile otherFile = this.GetPartFile( diskNumber, ( format == SplitNameFormat.XceedZipActiveX ) ? SplitNameFormat.None : SplitNameFormat.XceedZipActiveX );

        if( otherFile.Exists )
          file = otherFile;
      }

      return file;
    }

    /// <summary>
    /// Asks the session's DiskRequired handler for a disk of a spanned archive, for each part of a
    /// split archive written, and for a part that can't be found. The handler may point at another
    /// file; a missing part is asked for again until it is there. Without a handler, or when it
    /// answers Fail, a missing part or a full disk fails.
    /// </summary>
    private AbstractFile RequireDisk( FileSystemEventsSession session, uint diskNumber, Xceed.Utils.Storage.DiskRequiredReason reason, AbstractFile file )
    {
      bool reading = ( m_parts == null );

      if( reading ? ( file.Exists && !this.AllowSpanning ) : ( ( this.SplitSize == 0 ) && !this.AllowSpanning ) )
        return file;

      ZipEventsSession zipSession = session as ZipEventsSession;

      while( true )
      {
        bool missing = reading && !file.Exists;
        DiskRequiredEventArgs args = new DiskRequiredEventArgs( file, ( int )diskNumber + 1, ( Xceed.Zip.DiskRequiredReason )reason,
          ( missing || ( reason == Xceed.Utils.Storage.DiskRequiredReason.DiskFull ) ) ? DiskRequiredAction.Fail : DiskRequiredAction.Continue );

        if( zipSession != null )
          zipSession.OnDiskRequired( args );

        if( args.Action == DiskRequiredAction.Fail )
          throw new ZipIOException( "Part " + args.DiskNumber + " of the zip file is required.", args.ZipFile, null );

        file = args.ZipFile;

        if( !reading || file.Exists )
          return file;
      }
    }

    /// <summary>
    /// Copies count bytes, with the building byte progression (the last step is the caller's).
    /// </summary>
    private void CopyData( ZipEventsSession zipSession, FileSystemItem item, Stream source, Stream destination, byte[] buffer, long count, ref long allProcessed, long allTotal )
    {
      long itemTotal = count;
      long itemProcessed = 0;

      while( count > 0 )
      {
        int read = source.Read( buffer, 0, ( int )Math.Min( buffer.Length, count ) );

        if( read <= 0 )
          throw new InvalidZipStructureException( "An entry's data ends before its size.", this.StorageFile, new EndOfStreamException() );

        destination.Write( buffer, 0, read );
        count -= read;
        itemProcessed += read;
        allProcessed += read;

        if( ( zipSession != null ) && ( count > 0 ) )
          zipSession.OnBuildingZipByteProgression( item, itemProcessed, itemTotal, allProcessed, allTotal );
      }
    }

    /// <summary>
    /// The working file replaces the zip file; a failure (the file in use) is retried
    /// ZipHandler.NumRetries times.
    /// </summary>
    private void Commit( CommitFile commitFile )
    {
      for( int attempt = 0; ; attempt++ )
      {
        try
        {
          commitFile.Commit();
          return;
        }
        catch( Exception )
        {
          if( attempt >= ZipHandler.NumRetries )
            throw;

          Thread.Sleep( ZipHandler.RetryDelay );
        }
      }
    }

    private FileSystemItem CreateItem( ItemHeader header )
    {
      if( header.IsFolder )
        return new ZippedFolder( m_zipHandler, header.FullName );

      return new ZippedFile( m_zipHandler, header.FullName );
    }

    #endregion

    private ZipHandler m_zipHandler;
    private uint m_currentDiskNumber;
    private uint m_lastDiskNumber;
    /// <summary>
    /// The working files of the disks, while this storage writes a zip file anew; null on a
    /// storage that reads.
    /// </summary>
    private List<CommitFile> m_parts;
    private byte[] m_rawComment = new byte[ 0 ];
    /// <summary>
    /// The bytes before the first entry.
    /// </summary>
    private long m_prefixSize;
  }
}
