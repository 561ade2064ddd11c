using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using Xceed.FileSystem;
using Xceed.Utils.Files;
using Xceed.Utils.Storage;

using Path = Xceed.Utils.Paths.Path;

namespace Xceed.Zip
{
  /// <summary>
  /// The zip storage of a handler. It reads the entries from the end records and the central
  /// directory (after a prefix too), and Update writes the zip file anew in a working file that is
  /// then committed over it: the entries whose data didn't change are copied raw, the new ones come
  /// from their slave storages, and the central directory and end records follow.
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

    #endregion

    #region Reading

    public override void ReadItems( FileSystemEventsSession session, Stream stream )
    {
      ZipEventsSession zipSession = session as ZipEventsSession;

      try
      {
        EndHeader endHeader = EndHeader.Read( stream );

        if( endHeader == null )
          throw new InvalidDataException( "The end of central directory record can't be found: the file is not a zip file." );

        // The offsets read leave out a prefix that was put in front of the zip data afterwards.
        long offsetAdjustment = endHeader.PrefixSize;

        m_rawComment = endHeader.RawComment;
        m_prefixSize = endHeader.CentralDirectoryOffset;

        byte[] directory = new byte[ checked( ( int )endHeader.CentralDirectorySize ) ];

        stream.Position = endHeader.CentralDirectoryOffset;
        ReadFully( stream, directory, directory.Length );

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

          stream.Position = offset;

          StorageKey location = header.Location;

          location.DiskNumber = header.LocalHeaderDisk;
          location.Offset = offset;
          location.HeaderSize = localHeader.ReadLocalHeader( stream );
          location.DataSize = header.CompressedSize;
          location.TotalSize = location.HeaderSize + location.DataSize;

          // What stands before the first entry is a prefix (a self-extractor), kept by Update.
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
      }
      catch( Exception exception )
      {
        if( !( ( exception is InvalidDataException ) || ( exception is EndOfStreamException ) || ( exception is OverflowException )
          || ( exception is ArgumentOutOfRangeException ) || ( exception is FileSystemInternalException ) ) )
          throw;

        throw new InvalidZipStructureException( "The zip file's structure is invalid.", this.StorageFile, exception );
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
      long allTotal = m_prefixSize;
      long allProcessed = 0;

      foreach( ZipItemHandler itemHandler in itemHandlers )
        allTotal += this.GetDataSize( itemHandler );

      using( CommitFile commitFile = m_zipHandler.CreateNewCommitFile( session, this, 0, m_zipHandler.TempFolder ) )
      {
        Stream output = m_zipHandler.CreateNewStorageStream( session, this, commitFile.OpenWrite(), true );
        Stream source = null;
        BinaryWriter headerWriter = null;
        ItemHeader.TransientData transientData = null;

        try
        {
          ISpannedStream spannedOutput = ( ISpannedStream )output;
          byte[] buffer = new byte[ 65536 ];

          // A prefix (a self-extractor) stays in front of the zip data; the offsets written count
          // it, as the positions in the file.
          if( m_prefixSize > 0 )
          {
            source = this.OpenSource( session );
            source.Position = 0;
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

            offsets[ index ] = output.Position;
            headerSizes[ index ] = headerLength;
            header.LocalHeaderDisk = spannedOutput.DiskNumber;
            spannedOutput.WriteNoBreak( output, ( ( MemoryStream )headerWriter.BaseStream ).GetBuffer(), 0, headerLength );

            if( dataSize > 0 )
            {
              if( location.Storage == this )
              {
                if( source == null )
                  source = this.OpenSource( session );

                source.Position = location.Offset + location.HeaderSize;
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

          for( int index = 0; index < itemHandlers.Count; index++ )
          {
            ItemHeader header = ( ItemHeader )itemHandlers[ index ].Item;

            header.LocalHeaderOffset = offsets[ index ];
            itemHandlers[ index ].WriteCentralHeader( this, output, endHeader );
          }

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

        this.Commit( commitFile );
      }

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

    private Stream OpenSource( FileSystemEventsSession session )
    {
      return m_zipHandler.CreateNewStorageStream( session, this, this.OpenStorageFileForReading(), false );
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

    private static void ReadFully( Stream stream, byte[] buffer, int count )
    {
      int offset = 0;

      while( offset < count )
      {
        int read = stream.Read( buffer, offset, count - offset );

        if( read <= 0 )
          throw new EndOfStreamException();

        offset += read;
      }
    }

    #endregion

    private ZipHandler m_zipHandler;
    private byte[] m_rawComment = new byte[ 0 ];
    /// <summary>
    /// The bytes before the first entry.
    /// </summary>
    private long m_prefixSize;
  }
}
