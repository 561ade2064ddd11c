/*
 * Supplies a FileSystemEvents that asks for no event at all: every Wants property returns false,
 * and every raising method and sub-operation hook does nothing. A session built on it only queues
 * item pairs and never touches progression counters or event arguments. CreateSession refuses user
 * data and builds the session through the two-argument constructor, which leaves the counters and
 * argument objects unset.
 */
#region Namespaces

using Xceed.FileSystem;
#endregion Namespaces

namespace Xceed.FileSystem
{
  internal class EmptyFileSystemEvents : FileSystemEvents
  {
    public EmptyFileSystemEvents()
      : base()
    {
    }

    #region Overrides

    /// <summary>
    /// Any non-null user data throws FileSystemInternalException, because the two-argument session
    /// constructor has nowhere to store it.
    /// </summary>
    public override FileSystemEventsSession CreateSession( object sender, object userData )
    {
      if( userData != null )
        throw new FileSystemInternalException( "An EmptyFileSystemEvents cannot be matched with user data." );

      return new FileSystemEventsSession( this, sender );
    }

    /// <summary>
    /// Sub-operation boundaries need no bookkeeping here, since nothing is reported.
    /// </summary>
    public override void BeginSubOperation()
    {
    }

    public override void EndSubOperation()
    {
    }

    #endregion Overrides

    #region Wants handlers

    /// <summary>
    /// The session built by CreateSession has null argument and progression fields, so each of
    /// these must return false; returning true from any of them would make the session dereference
    /// one of those null fields.
    /// </summary>
    protected internal override bool WantsScanningFolder
    {
      get { return false; }
    }

    protected internal override bool WantsItemProgression
    {
      get { return false; }
    }

    protected internal override bool WantsByteProgression
    {
      get { return false; }
    }

    protected internal override bool WantsItemException
    {
      get { return false; }
    }

    protected internal override bool WantsPathException
    {
      get { return false; }
    }

    protected internal override bool WantsItemCompletion
    {
      get { return false; }
    }



    protected internal override bool WantsAddingItemToProcess
    {
      get { return false; }
    }

    protected internal override bool WantsPropertiesAppliedToItem
    {
      get { return false; }
    }

    #endregion Wants handlers

    #region Raising event methods

    /// <summary>
    /// The raising methods are empty, so even a direct call reports nothing.
    /// </summary>
    protected internal override void OnByteProgression( object sender, ByteProgressionEventArgs e )
    {
    }

    protected internal override void OnItemProgression( object sender, ItemProgressionEventArgs e )
    {
    }

    protected internal override void OnItemCompletion( object sender, ItemProgressionEventArgs e )
    {
    }

    protected internal override void OnScanningFolder( object sender, ScanningFolderEventArgs e )
    {
    }

    protected internal override void OnItemException( object sender, ItemExceptionEventArgs e )
    {
    }

    protected internal override void OnPathException( object sender, PathExceptionEventArgs e )
    {
    }

    protected internal override void OnAddingItemToProcess( object sender, ItemProcessingEventArgs e )
    {
    }

    protected internal override void OnPropertiesAppliedToItem( object sender, ItemProcessingEventArgs e )
    {
    }

    #endregion Raising event methods
  }
}
