using System;
using System.Threading;

namespace Xceed.FileSystem
{
  /// <summary>
  /// The events of file-system operations. An operation creates a session from this object, and
  /// the session asks the Wants* flags before it builds and raises an event. Between
  /// BeginSubOperation and EndSubOperation, an operation nested in another on the same thread
  /// (such as the CreateWrite of a copy) reports no item, byte, completion or adding events of its
  /// own.
  /// </summary>
  public class FileSystemEvents
  {
    /// <summary>
    /// Events with no handlers, for operations called without events.
    /// </summary>
    public static readonly FileSystemEvents Empty = new EmptyFileSystemEvents();

    public FileSystemEvents()
    {
    }

    #region Events

    public event ScanningFolderEventHandler ScanningFolder;

    public event ItemProgressionEventHandler ItemProgression;

    public event ByteProgressionEventHandler ByteProgression;

    public event ItemExceptionEventHandler ItemException;

    public event PathExceptionEventHandler PathException;

    public event ItemProgressionEventHandler ItemCompletion;

    public event ItemProcessingEventHandler AddingItemToProcess;

    public event ItemProcessingEventHandler PropertiesAppliedToItem;

    #endregion Events

    #region Public Methods

    public virtual FileSystemEventsSession CreateSession( object sender, object userData )
    {
      return new FileSystemEventsSession( this, sender, userData );
    }

    public virtual void BeginSubOperation()
    {
      // A ThreadLocal<int> starts at 0 on each thread, so Begin and End must be paired on the same
      // thread; nested pairs add up.
      m_subOperationDepth.Value++;
    }

    public virtual void EndSubOperation()
    {
      // An End without a matching Begin leaves the depth below 0, and the filtered events stay off
      // on that thread until a Begin.
      m_subOperationDepth.Value--;
    }

    #endregion Public Methods

    #region Wants handlers

    protected internal virtual bool WantsScanningFolder
    {
      // Scanning, exception and properties-applied events are raised at any depth, so an error
      // inside a sub-operation is still reported.
      get { return ( this.ScanningFolder != null ); }
    }

    protected internal virtual bool WantsItemProgression
    {
      get { return ( this.ItemProgression != null ) && ( m_subOperationDepth.Value == 0 ); }
    }

    protected internal virtual bool WantsByteProgression
    {
      get { return ( this.ByteProgression != null ) && ( m_subOperationDepth.Value == 0 ); }
    }

    protected internal virtual bool WantsItemException
    {
      get { return ( this.ItemException != null ); }
    }

    protected internal virtual bool WantsPathException
    {
      get { return ( this.PathException != null ); }
    }

    protected internal virtual bool WantsItemCompletion
    {
      get { return ( this.ItemCompletion != null ) && ( m_subOperationDepth.Value == 0 ); }
    }

    protected internal virtual bool WantsAddingItemToProcess
    {
      get { return ( this.AddingItemToProcess != null ) && ( m_subOperationDepth.Value == 0 ); }
    }

    protected internal virtual bool WantsPropertiesAppliedToItem
    {
      get { return ( this.PropertiesAppliedToItem != null ); }
    }

    #endregion Wants handlers

    #region Raising event methods

    protected internal virtual void OnScanningFolder( object sender, ScanningFolderEventArgs e )
    {
      // Null arguments throw even when no handler is attached.
      this.ValidateParams( sender, e );
      // The handler is copied first, so a handler removed on another thread between the test and
      // the call does not end in a null call.
      ScanningFolderEventHandler handler = this.ScanningFolder;

      if( handler != null )
        handler( sender, e );
    }

    /// <summary>
    /// The depth is not checked here; a sub-operation stays quiet only because sessions ask the
    /// Wants flags first.
    /// </summary>
    protected internal virtual void OnItemProgression( object sender, ItemProgressionEventArgs e )
    {
      this.ValidateParams( sender, e );
      ItemProgressionEventHandler handler = this.ItemProgression;

      if( handler != null )
        handler( sender, e );
    }

    protected internal virtual void OnByteProgression( object sender, ByteProgressionEventArgs e )
    {
      this.ValidateParams( sender, e );
      ByteProgressionEventHandler handler = this.ByteProgression;

      if( handler != null )
        handler( sender, e );
    }

    protected internal virtual void OnItemException( object sender, ItemExceptionEventArgs e )
    {
      this.ValidateParams( sender, e );
      ItemExceptionEventHandler handler = this.ItemException;

      if( handler != null )
        handler( sender, e );
    }

    protected internal virtual void OnPathException( object sender, PathExceptionEventArgs e )
    {
      this.ValidateParams( sender, e );
      PathExceptionEventHandler handler = this.PathException;

      if( handler != null )
        handler( sender, e );
    }

    protected internal virtual void OnItemCompletion( object sender, ItemProgressionEventArgs e )
    {
      this.ValidateParams( sender, e );
      ItemProgressionEventHandler handler = this.ItemCompletion;

      if( handler != null )
        handler( sender, e );
    }

    protected internal virtual void OnAddingItemToProcess( object sender, ItemProcessingEventArgs e )
    {
      this.ValidateParams( sender, e );
      ItemProcessingEventHandler handler = this.AddingItemToProcess;

      if( handler != null )
        handler( sender, e );
    }

    protected internal virtual void OnPropertiesAppliedToItem( object sender, ItemProcessingEventArgs e )
    {
      this.ValidateParams( sender, e );
      ItemProcessingEventHandler handler = this.PropertiesAppliedToItem;

      if( handler != null )
        handler( sender, e );
    }

    protected void ValidateParams( object sender, EventArgs e )
    {
      if( sender == null )
        throw new ArgumentNullException( "sender" );

      if( e == null )
        throw new ArgumentNullException( "e" );
    }

    #endregion Raising event methods

    /// <summary>
    /// Per thread, as worker threads report on the same events object.
    /// </summary>
    private readonly ThreadLocal<int> m_subOperationDepth = new ThreadLocal<int>();
  }
}
