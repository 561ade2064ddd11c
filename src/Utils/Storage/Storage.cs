using System;
using System.Collections.Generic;
using System.IO;

using Xceed.FileSystem;

namespace Xceed.Utils.Storage
{
  /// <summary>
  /// The items kept in one physical file, ordered by location. A storage that can't be updated in
  /// place (an archive) writes each item's data to a slave storage: a temporary file that holds
  /// that data until Update writes the archive anew.
  /// </summary>
  internal abstract class Storage : ISpannedStorage
  {
    protected Storage( StorageHandler handler, AbstractFile storageFile )
    {
      if( handler == null )
        throw new ArgumentNullException( "handler" );

      if( storageFile == null )
        throw new ArgumentNullException( "storageFile" );

      m_handler = handler;
      m_storageFile = storageFile;
    }

    #region Public Properties

    public StorageHandler Handler
    {
      get { return m_handler; }
    }

    /// <summary>
    /// The file of the current disk.
    /// </summary>
    public AbstractFile StorageFile
    {
      get { return m_storageFile; }
      protected set { m_storageFile = value; }
    }

    /// <summary>
    /// Only a slave storage, which holds new data, is written in place.
    /// </summary>
    public virtual bool CanUpdateInPlace
    {
      get { return ( m_master != null ); }
    }

    public StorageItem FirstItem
    {
      get { return ( m_items.Count == 0 ) ? null : m_items.Values[ 0 ]; }
    }

    public ICollection<Storage> SlaveStorages
    {
      get { return m_slaveStorages; }
    }

    #endregion

    #region Public Methods

    public abstract void ReadItems( FileSystemEventsSession session, Stream stream );

    public abstract void Update( FileSystemEventsSession session );

    /// <summary>
    /// Each item written gets its own slave storage, made by OpenWrite; until then the item stays
    /// with this storage.
    /// </summary>
    public virtual Storage FindSlaveStorage( StorageItem item )
    {
      return this;
    }

    public virtual void CleanUpSlaveStorages()
    {
      foreach( Storage slave in m_slaveStorages )
      {
        try
        {
          if( slave.StorageFile.Exists )
            slave.StorageFile.Delete();
        }
        catch
        {
        }
      }

      m_slaveStorages.Clear();
    }

    public virtual void FinalRelease()
    {
    }

    /// <summary>
    /// Any change marks the handler modified: the next final release rebuilds.
    /// </summary>
    public virtual void RequiresUpdate( StorageItem item, bool allowAdd )
    {
      m_handler.RequiresUpdate();
    }

    /// <summary>
    /// Returns the item's data: a stream positioned after its header, on the item's disk, that ends
    /// with the data.
    /// </summary>
    public virtual Stream OpenRead( FileSystemEventsSession session, StorageItem item, object context )
    {
      StorageKey location = item.Location;

      if( location.DiskNumber != this.CurrentDiskNumber )
        this.ChangeDisk( session, location.DiskNumber, DiskRequiredReason.Reading );

      Stream stream = m_handler.CreateNewStorageStream( session, this, this.OpenStorageFileForReading(), false );

      try
      {
        stream.Position = location.Offset + location.HeaderSize;
        ( ( ISpannedStream )stream ).Lock( location.DataSize );
      }
      catch
      {
        stream.Close();
        throw;
      }

      return stream;
    }

    /// <summary>
    /// Returns a stream for the item's new data. A storage that can't be written in place opens it
    /// on a slave storage. The stream holds a reference on the handler until it is closed.
    /// </summary>
    public virtual Stream OpenWrite( FileSystemEventsSession session, StorageItem item, bool create )
    {
      if( !this.CanUpdateInPlace )
      {
        Storage slave = m_handler.CreateNewStorage();

        slave.m_master = this;
        m_slaveStorages.Add( slave );

        return slave.OpenWrite( session, item, create );
      }

      // While the master is rebuilt (a repack), no reference can be taken on the handler.
      bool holdReference = ( m_master == null ) || !m_master.m_updating;

      return new ItemWriteStream( session, this, item, this.OpenStorageFileForWriting(), holdReference );
    }

    #endregion

    #region ISpannedStorage Members

    public virtual ulong SplitSize
    {
      get { return 0; }
    }

    public virtual bool AllowSpanning
    {
      get { return false; }
    }

    public virtual uint CurrentDiskNumber
    {
      get { return 0; }
    }

    public virtual bool IsOnLastDisk
    {
      get { return true; }
    }

    public virtual bool HaveCurrentDiskNumber
    {
      get { return true; }
    }

    public virtual uint LastDiskNumber
    {
      get { return 0; }
    }

    public virtual bool HaveLastDiskNumber
    {
      get { return true; }
    }

    public virtual void ChangeDisk( FileSystemEventsSession session, uint diskNumber, DiskRequiredReason reason )
    {
      AbstractFile storageFile = m_storageFile;

      this.DoChangeDisk( session, ref diskNumber, reason, ref storageFile );
      m_storageFile = storageFile;
    }

    public virtual void DoChangeDisk( FileSystemEventsSession session, ref uint diskNumber, DiskRequiredReason reason, ref AbstractFile storageFile )
    {
      throw new FileSystemNotSupportedException( "The storage is not split or spanned.", m_storageFile );
    }

    public virtual Stream OpenStorageFileForWriting()
    {
      if( m_storageFile.Exists )
        return m_storageFile.OpenWrite( true );

      return m_storageFile.CreateWrite();
    }

    public virtual Stream OpenStorageFileForReading()
    {
      return m_storageFile.OpenRead( FileShare.Read );
    }

    #endregion

    #region Protected Members

    /// <summary>
    /// Adds an item read from this storage; its key must not overlap another one.
    /// </summary>
    protected void AddStoredItem( StorageItem item )
    {
      item.Location.Storage = this;
      m_items.Add( item.Location, item );
    }

    protected void ClearStoredItems()
    {
      m_items.Clear();
    }

    /// <summary>
    /// True while Update runs: the slaves then write without holding a handler reference.
    /// </summary>
    protected bool Updating
    {
      get { return m_updating; }
      set { m_updating = value; }
    }

    /// <summary>
    /// Called when a write stream closes, with the number of bytes written for the item.
    /// </summary>
    protected virtual void OnItemWritten( StorageItem item, long dataSize )
    {
    }

    #endregion

    /// <summary>
    /// Writes one item's data to a slave storage; the item points at it from the start, and gets
    /// its size when the stream closes.
    /// </summary>
    private class ItemWriteStream : Stream
    {
      public ItemWriteStream( FileSystemEventsSession session, Storage storage, StorageItem item, Stream innerStream, bool holdReference )
      {
        m_session = session;
        m_storage = storage;
        m_item = item;
        m_innerStream = innerStream;
        m_holdReference = holdReference;

        if( holdReference )
          storage.Handler.AddReference();

        StorageKey location = item.Location;

        location.Storage = storage;
        location.DiskNumber = 0;
        location.Offset = 0;
        location.HeaderSize = 0;
        location.DataSize = 0;
        location.TotalSize = 0;
      }

      public override bool CanRead
      {
        get { return false; }
      }

      public override bool CanSeek
      {
        get { return false; }
      }

      public override bool CanWrite
      {
        get { return ( m_innerStream != null ); }
      }

      public override long Length
      {
        get { return m_length; }
      }

      public override long Position
      {
        get { return m_length; }
        set { throw new NotSupportedException(); }
      }

      public override void Flush()
      {
        m_innerStream.Flush();
      }

      public override int Read( byte[] buffer, int offset, int count )
      {
        throw new NotSupportedException();
      }

      public override long Seek( long offset, SeekOrigin origin )
      {
        throw new NotSupportedException();
      }

      public override void SetLength( long value )
      {
        throw new NotSupportedException();
      }

      public override void Write( byte[] buffer, int offset, int count )
      {
        if( m_innerStream == null )
          throw new ObjectDisposedException( "ItemWriteStream" );

        m_innerStream.Write( buffer, offset, count );
        m_length += count;
      }

      protected override void Dispose( bool disposing )
      {
        if( disposing && ( m_innerStream != null ) )
        {
          Stream innerStream = m_innerStream;
          m_innerStream = null;

          try
          {
            innerStream.Close();

            m_item.Location.DataSize = m_length;
            m_item.Location.TotalSize = m_length;
            m_storage.OnItemWritten( m_item, m_length );
          }
          finally
          {
            if( m_holdReference )
              m_storage.Handler.ReleaseReference( m_session );
          }
        }

        base.Dispose( disposing );
      }

      private FileSystemEventsSession m_session;
      private Storage m_storage;
      private StorageItem m_item;
      private Stream m_innerStream;
      private long m_length;
      private bool m_holdReference;
    }

    private StorageHandler m_handler;
    private AbstractFile m_storageFile;
    private Storage m_master;
    private bool m_updating;
    private List<Storage> m_slaveStorages = new List<Storage>();
    private SortedList<StorageKey, StorageItem> m_items = new SortedList<StorageKey, StorageItem>( new StorageKeyComparer() );
  }
}
