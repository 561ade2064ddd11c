using System;

namespace Xceed.FileSystem
{
  /// <summary>
  /// Begins an update on construction and ends it once on Dispose; a null IBatchUpdateable makes
  /// both do nothing.
  /// </summary>
  internal class AutoBatchUpdate : IDisposable
  {
    public AutoBatchUpdate( IBatchUpdateable batchUpdateable )
      : this( batchUpdateable, null, null )
    {
    }

    public AutoBatchUpdate( IBatchUpdateable batchUpdateable, FileSystemEvents events, object userData )
    {
      m_batchUpdateable = batchUpdateable;
      m_events = events;
      m_userData = userData;

      if( m_batchUpdateable == null )
        return;

      // Begin and End use the same overload, chosen by whether events were given.
      if( m_events == null )
        m_batchUpdateable.BeginUpdate();
      else
        m_batchUpdateable.BeginUpdate( m_events, m_userData );
    }

    public void Dispose()
    {
      IBatchUpdateable batchUpdateable = m_batchUpdateable;
      // The field is cleared before EndUpdate, so a second Dispose does nothing, even after
      // EndUpdate threw.
      m_batchUpdateable = null;

      if( batchUpdateable == null )
        return;

      if( m_events == null )
        batchUpdateable.EndUpdate();
      else
        batchUpdateable.EndUpdate( m_events, m_userData );
    }

    private IBatchUpdateable m_batchUpdateable;
    private FileSystemEvents m_events;
    private object m_userData;
  }
}
