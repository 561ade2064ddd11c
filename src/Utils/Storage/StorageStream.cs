#region Namespaces

using System;
using System.IO;
using Xceed.FileSystem;
using Xceed.Utils.Exceptions;
using Xceed.Utils.Streams;

#endregion Namespaces

namespace Xceed.Utils.Storage
{
  /// <summary>
  /// Stream over one disk or volume of a spanned or split storage. It switches disks on end of
  /// data, on reaching the split size, or on a full disk. Position and Length add the sizes of the
  /// disks already read.
  /// </summary>
  class StorageStream : Stream, ISpannedStream, IPassThroughStream, ITransientStream
  {
    #region Private Members

    private bool m_disposed;
    private FileSystemEventsSession m_session;
    private ISpannedStorage m_storage;
    private System.IO.Stream m_innerStream;
    private bool m_writing;
    private bool m_allowBreak;
    private ulong m_splitSize;
    private bool m_allowSpanning;
    private long m_position;
    private long m_spanOffset;
    private bool m_locked;
    private long m_lockCount;
    private bool m_transient;

    #endregion

    #region Constructors

    public StorageStream( FileSystemEventsSession session, ISpannedStorage storage,
      System.IO.Stream stream, bool writing )
    {
      if ( storage == null )
        throw new ArgumentNullException( "storage" );

      if ( stream == null )
        throw new ArgumentNullException( "stream" );

      m_allowBreak  = true;
      // A value of -1 means the position comes from the inner stream. A non-seekable writer tracks
      // its own position, starting at 0.
      m_position    = -1;
      m_innerStream = stream;
      m_session     = session;
      m_storage     = storage;
      m_writing     = writing;

      if ( writing && !m_innerStream.CanSeek )
      {
        m_position = 0;
      }

      m_allowSpanning = storage.AllowSpanning;
      m_splitSize     = storage.SplitSize;
    }

    #endregion

    #region Properties

    #region CanRead

    public override bool CanRead
    {
      get
      {
        this.CheckIfDisposed();
        return m_innerStream.CanRead;
      }
    }

    #endregion

    #region CanSeek

    public override bool CanSeek
    {
      get
      {
        this.CheckIfDisposed();
        return m_innerStream.CanSeek;
      }
    }

    #endregion

    #region CanWrite

    public override bool CanWrite
    {
      get
      {
        this.CheckIfDisposed();
        return m_innerStream.CanWrite;
      }
    }

    #endregion

    #region Length

    public override long Length
    {
      get
      {
        this.CheckIfDisposed();
        return ( m_innerStream.Length + m_spanOffset );
      }
    }

    #endregion

    #region InnerPosition property

    private long InnerPosition
    {
      get
      {
        this.CheckIfDisposed();

        // The tracked position replaces Position on streams that cannot report it.
        if ( m_position == -1 )
        {
          return m_innerStream.Position;
        }
        else
        {
          return m_position;
        }
      }
      set
      {
        this.CheckIfDisposed();
        m_innerStream.Position = value;
      }
    }

    #endregion

    #region Position

    public override long Position
    {
      get
      {
        this.CheckIfDisposed();
        return ( this.InnerPosition + m_spanOffset );
      }
      set
      {
        this.CheckIfDisposed();

        // Once a read has crossed a disk, seeking is refused, because m_spanOffset only
        // accumulates and an absolute position cannot be mapped back to a disk.
        if ( m_spanOffset != 0 )
          throw new FileSystemIOException( "Cannot seek within a file when reading a spanned zip file." );

        this.InnerPosition = value;
      }
    }

    #endregion Position

    #region InnerStream property

    public System.IO.Stream InnerStream
    {
      get
      {
        this.CheckIfDisposed();
        return m_innerStream;
      }
    }
    #endregion InnerStream property

    #region Transient property

    public bool Transient
    {
      get { return m_transient; }
      set
      {
        this.CheckIfDisposed();
        m_transient = value;
      }
    }

    #endregion Transient

    #region AllowBreak property

    public bool AllowBreak
    {
      get
      {
        this.CheckIfDisposed();
        return m_allowBreak;
      }
      set
      {
        this.CheckIfDisposed();
        m_allowBreak = value;
      }
    }

    #endregion AllowBreak

    #region Session property

    public FileSystemEventsSession Session
    {
      get
      {
        return m_session;
      }
    }

    #endregion Session

    #region Storage property

    public ISpannedStorage Storage
    {
      get
      {
        return m_storage;
      }
    }

    #endregion Storage

    #endregion Properties

    #region Methods

    #region Flush

    public override void Flush()
    {
      this.CheckIfDisposed();
      m_innerStream.Flush();
    }

    #endregion

    #region Seek

    public override long Seek(long offset, SeekOrigin origin)
    {
      this.CheckIfDisposed();
      return m_innerStream.Seek( offset, origin );
    }

    #endregion

    #region SetLength

    public override void SetLength(long value)
    {
      this.CheckIfDisposed();
      m_innerStream.SetLength(value);
    }

    #endregion

    #region Read

    public override int Read( byte[] buffer, int offset, int count )
    {
      this.CheckIfDisposed();

      if ( m_locked )
      {
        // In locked mode, at most m_lockCount bytes are returned in total, and 0 is returned once
        // that budget is used up.
        if ( m_lockCount == 0 )
        {
          return 0;
        }

        if ( count > m_lockCount )
        {
          count = (int)m_lockCount;
        }
      }

      int readCount = m_innerStream.Read( buffer, offset, count );

      // End of data on a disk before the last one of a multi-disk storage moves to the next disk
      // and retries the read. The recursion continues until data is found or ChangeDisk throws.
      if ( ( readCount == 0 ) &&
           ( count > 0 ) &&
           m_storage.HaveLastDiskNumber &&
           ( m_storage.LastDiskNumber > 0 ) &&
           !m_storage.IsOnLastDisk )
      {
        this.ChangeDisk( ( m_storage.CurrentDiskNumber + 1 ), DiskRequiredReason.Reading );
        return this.Read( buffer, offset, count );
      }

      if (m_locked)
      {
        m_lockCount -= readCount;
      }

      return readCount;
    }

    #endregion

    #region Write

    public override void Write(byte[] buffer, int offset, int count)
    {
      this.CheckIfDisposed();

      /*
       * Things to keep in mind:
       * - If the current position is equal to the split size, and this storage item is not known in advance
       *   not to fit in the current storage file, then move to the next storage file (spanning to the next disk).
       * - If the current position is equal or above the split size, the next disk should be obtained.
       * - If the new position is above the split size, and spanning is not allowed in this storage,
       *   then a new disk must be obtained.
       * - If the disk starts at position zero, the file must be erased before use (overwritten).
       * - If the write will span two disks, then spanning must be allowed.
       */

      ulong splitSize = m_splitSize;
      ulong currentPosition = (ulong)this.InnerPosition;
      ulong expectedPosition = currentPosition + (ulong)count;

      if ( splitSize > 0 )
      {
        // Moves on when this disk is full, or when an unbreakable block would not fit.
        // Values are read again afterwards, because ChangeDisk resets the position.
        if ( ( currentPosition >= splitSize ) ||
             ( !m_allowBreak && ( expectedPosition > splitSize ) ) )
        {
          this.ChangeDisk( m_storage.CurrentDiskNumber + 1u, DiskRequiredReason.SplitSizeReached );
        }

        splitSize = m_splitSize;
        currentPosition = (ulong)this.InnerPosition;
        expectedPosition = currentPosition + (ulong)count;

        // If this count goes past the limit...
        if ( expectedPosition > splitSize )
        {
          // spanning is not allowed for this data?
          if ( !m_allowBreak )
          {
            // An unbreakable block still does not fit on a fresh disk.
            throw new FileSystemIOException( "The split size (" + splitSize + ") is too small." );
          }

          // Write up to the end of the split...
          int localCount = (int)( splitSize - currentPosition );
          this.InternalWrite( buffer, offset, localCount );

          // and write the rest on the next disk.
          this.Write( buffer, offset + localCount, count - localCount );
          return;
        }
      }

      this.InternalWrite( buffer, offset, count );
    }

    #endregion

    #region WriteNoBreak

    public void WriteNoBreak(byte[] buffer, int offset, int count)
    {
      this.WriteNoBreak(this, buffer, offset, count);
    }

    /// <summary>
    /// Forces the whole block onto one disk by clearing m_allowBreak around the write. The outer
    /// stream lets layered streams route through their own Write.
    /// </summary>
    public void WriteNoBreak(Stream outerStream, byte[] buffer, int offset, int count)
    {
      m_allowBreak = false;

      try
      {
        outerStream.Write(buffer, offset, count);
      }
      finally
      {
        m_allowBreak = true;
      }
    }

    #endregion

    #region InternalWrite

    private void InternalWrite(byte[] buffer, int offset, int count)
    {
      bool retryWrite;

      do
      {
        var oldPosition = this.InnerPosition;
        retryWrite = false;

        try
        {
          m_innerStream.Write(buffer, offset, count);

          // Flushing after each write makes a full disk surface as an IOException here, where the
          // write can be retried on a new disk.
          if ( m_allowSpanning )
            m_innerStream.Flush();

          if (m_position != -1)
          {
            m_position = m_position + count;
          }
        }
        catch ( System.IO.IOException )
        {
          // Without spanning, IOExceptions propagate. With spanning, what the full disk took of
          // the buffer is cut, and the whole buffer is retried on the next disk.
          if ( !m_allowSpanning )
          {
            throw;
          }

          m_innerStream.SetLength( oldPosition );
          this.ChangeDisk( ( m_storage.CurrentDiskNumber + 1 ), DiskRequiredReason.DiskFull );
          retryWrite = true;
        }
      }
      while ( retryWrite );
    }

    #endregion InternalWrite

    #region DiskNumber

    public uint DiskNumber
    {
      get
      {
        this.CheckIfDisposed();
        return m_storage.CurrentDiskNumber;
      }
    }

    #endregion

    #region Lock

    /// <summary>
    /// A lock count of 0 makes subsequent reads return 0 immediately.
    /// </summary>
    public void Lock(long lockCount)
    {
      if ( lockCount < 0 )
      {
        ThrowException.ThrowArgumentOutOfRangeException( "lockCount", lockCount,
          "The lock count cannot be less than zero." );
      }

      if ( !m_storage.HaveCurrentDiskNumber )
      {
        throw new InvalidOperationException( "Cannot lock while current disk number is unknown." );
      }

      m_locked = true;
      m_lockCount = lockCount;
    }

    #endregion

    #region ChangeDisk

    public void ChangeDisk(uint diskNumber, DiskRequiredReason reason)
    {
      bool firstTime = false;

      // A write-side disk change at position 0 means nothing was written to the current disk. Its
      // file is deleted and the same disk number is requested again rather than the next one.
      if ( m_writing && this.InnerPosition == 0 )
      {
        firstTime = true;
      }

      if ( m_writing )
      {
        m_innerStream.Close();
      }
      else
      {
        // On read, the bytes consumed on this disk are added to the offset so that Position stays
        // continuous across disks.
        m_spanOffset += m_innerStream.Position;
        m_innerStream.Close();
      }

      m_innerStream = null;

      if ( firstTime )
      {
        m_storage.StorageFile.Delete();
        diskNumber--;
      }

      m_storage.ChangeDisk( m_session, diskNumber, reason );

      if ( m_writing )
      {
        m_innerStream = m_storage.OpenStorageFileForWriting();

        // The self-tracked position restarts on the new disk.
        if ( m_position != -1 )
        {
          m_position = 0;
        }
      }
      else
      {
        m_innerStream = m_storage.OpenStorageFileForReading();
      }
    }
    #region Disposing pattern related methods

    /// <summary>
    /// Releases the resources used by the <see cref="StorageStream"/>.
    /// </summary>
    /// <param name="disposing">Whether this is directly called by client code.</param>
    protected override void Dispose(bool disposing)
    {
      if (!m_disposed)
      {
        if (disposing)
        {
          // Actions to perform upon closing
          if (m_innerStream != null && !m_transient)
          {
            if ( m_writing )
            {
              m_innerStream.Close();
            }
            else
            {
              m_innerStream.Close();
            }
          }
        }

        m_innerStream = null;
        m_disposed = true;
      }
    }

    /// <summary>
    /// Checks if the current object has been disposed and throws an ObjectDisposedException if so.
    /// </summary>
    /// <remarks>All public methods should call this method first in case the member is accessed
    /// after being disposed.</remarks>
    private void CheckIfDisposed()
    {
      if ( m_disposed )
        throw new ObjectDisposedException( "TransientStream", "Cannot access a stream once it has been closed." );
    }

    #endregion Disposing pattern related methods
    #endregion

    #endregion
  } // StorageStream
} // Xceed.Utils.Storage namespace
