using System;
using System.Reflection;

using Xceed.FileSystem;

namespace Xceed.Zip
{
  /// <summary>
  /// The session of an operation on a zip archive: besides the file-system events, it raises the
  /// zip events of its ZipEvents while the archive is read and while it is built anew. Handler
  /// failures are rethrown wrapped in TargetInvocationException, and UserData set by a handler is
  /// carried into the next event.
  /// </summary>
  public class ZipEventsSession : FileSystemEventsSession
  {
    #region Constructors

    protected internal ZipEventsSession( ZipEvents events, object sender, object userData )
      : base( events, sender, userData )
    {
      m_zipEvents = events;

      m_zipItems = new ProgressionInfo();
      m_currentZipItemBytes = new ProgressionInfo();
      m_allZipItemsBytes = new ProgressionInfo();

      m_zipItemProgressionArgs = new ItemProgressionEventArgs( m_zipItems );
      m_zipByteProgressionArgs = new ByteProgressionEventArgs( m_currentZipItemBytes, m_allZipItemsBytes );
    }

    #endregion Constructors

    #region Internal Properties

    internal bool WantsReadingZipItemProgression
    {
      get { return m_zipEvents.WantsReadingZipItemProgression; }
    }

    internal bool WantsBuildingZipItemProgression
    {
      get { return m_zipEvents.WantsBuildingZipItemProgression; }
    }

    internal bool WantsBuildingZipByteProgression
    {
      get { return m_zipEvents.WantsBuildingZipByteProgression; }
    }

    internal bool WantsGatheringZipContentByteProgression
    {
      get { return m_zipEvents.WantsGatheringZipContentByteProgression; }
    }

    #endregion Internal Properties

    #region Internal Methods

    /// <summary>
    /// One entry of the central directory was read: processed of total.
    /// </summary>
    internal void OnReadingZipItemProgression( FileSystemItem item, long processed, long total )
    {
      if( !m_zipEvents.WantsReadingZipItemProgression )
        return;

      this.PrepareItemArgs( item, processed, total );

      try
      {
        m_zipEvents.OnReadingZipItemProgression( m_sender, m_zipItemProgressionArgs );
      }
      catch( Exception error )
      {
        throw new TargetInvocationException( error );
      }

      m_userData = m_zipItemProgressionArgs.UserData;
    }

    /// <summary>
    /// The bytes of the zip content (its central directory) read so far, of total.
    /// </summary>
    internal void OnGatheringZipContentByteProgression( long processed, long total )
    {
      if( !m_zipEvents.WantsGatheringZipContentByteProgression )
        return;

      this.PrepareByteArgs( null, processed, total, processed, total );

      try
      {
        m_zipEvents.OnGatheringZipContentByteProgression( m_sender, m_zipByteProgressionArgs );
      }
      catch( Exception error )
      {
        throw new TargetInvocationException( error );
      }

      m_userData = m_zipByteProgressionArgs.UserData;
    }

    /// <summary>
    /// An entry is being written to the new zip file: processed of total.
    /// </summary>
    internal void OnBuildingZipItemProgression( FileSystemItem item, long processed, long total )
    {
      if( !m_zipEvents.WantsBuildingZipItemProgression )
        return;

      this.PrepareItemArgs( item, processed, total );

      try
      {
        m_zipEvents.OnBuildingZipItemProgression( m_sender, m_zipItemProgressionArgs );
      }
      catch( Exception error )
      {
        throw new TargetInvocationException( error );
      }

      m_userData = m_zipItemProgressionArgs.UserData;
    }

    /// <summary>
    /// The bytes of the new zip file written so far: for the current entry and for the whole file.
    /// </summary>
    internal void OnBuildingZipByteProgression( FileSystemItem item, long itemProcessed, long itemTotal, long allProcessed, long allTotal )
    {
      if( !m_zipEvents.WantsBuildingZipByteProgression )
        return;

      this.PrepareByteArgs( item, itemProcessed, itemTotal, allProcessed, allTotal );

      try
      {
        m_zipEvents.OnBuildingZipByteProgression( m_sender, m_zipByteProgressionArgs );
      }
      catch( Exception error )
      {
        throw new TargetInvocationException( error );
      }

      m_userData = m_zipByteProgressionArgs.UserData;
    }

    /// <summary>
    /// A split or spanned archive needs another part; the handler answers in the arguments.
    /// </summary>
    internal void OnDiskRequired( DiskRequiredEventArgs e )
    {
      if( !m_zipEvents.WantsDiskRequired )
        return;

      try
      {
        m_zipEvents.OnDiskRequired( m_sender, e );
      }
      catch( Exception error )
      {
        throw new TargetInvocationException( error );
      }
    }

    #endregion Internal Methods

    #region Private Methods

    private void PrepareItemArgs( FileSystemItem item, long processed, long total )
    {
      m_zipItems.Total = total;
      m_zipItems.Processed = processed;

      m_zipItemProgressionArgs.CurrentItem = item;
      m_zipItemProgressionArgs.TargetItem = null;
      m_zipItemProgressionArgs.UserData = m_userData;
    }

    private void PrepareByteArgs( FileSystemItem item, long itemProcessed, long itemTotal, long allProcessed, long allTotal )
    {
      m_currentZipItemBytes.Total = itemTotal;
      m_currentZipItemBytes.Processed = itemProcessed;
      m_allZipItemsBytes.Total = allTotal;
      m_allZipItemsBytes.Processed = allProcessed;

      m_zipByteProgressionArgs.CurrentItem = item;
      m_zipByteProgressionArgs.TargetItem = null;
      m_zipByteProgressionArgs.UserData = m_userData;
    }

    #endregion Private Methods

    #region Private Fields

    private ZipEvents m_zipEvents;

    private ProgressionInfo m_zipItems;
    private ProgressionInfo m_currentZipItemBytes;
    private ProgressionInfo m_allZipItemsBytes;

    private ItemProgressionEventArgs m_zipItemProgressionArgs;
    private ByteProgressionEventArgs m_zipByteProgressionArgs;

    #endregion Private Fields
  }
}
