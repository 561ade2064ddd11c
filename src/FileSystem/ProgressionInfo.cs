using System.Threading;

namespace Xceed.FileSystem
{
  /// <summary>
  /// A processed count against a total, for items or bytes.
  /// </summary>
  public class ProgressionInfo
  {
    public long Total
    {
      get
      {
        return m_total;
      }
      set
      {
        m_total = value;
      }
    }

    public long Processed
    {
      get
      {
        return Interlocked.Read( ref m_processed );
      }
      set
      {
        Interlocked.Exchange( ref m_processed, value );
      }
    }

    /// <summary>
    /// 0 to 100; 0 while the total is unknown.
    /// </summary>
    public int Percent
    {
      get
      {
        if( m_total <= 0 )
          return 0;

        return ( int )( this.Processed * 100 / m_total );
      }
    }

    /// <summary>
    /// Atomic, as worker threads add to the same all-files count.
    /// </summary>
    public void IncrementProcessed( long increment )
    {
      Interlocked.Add( ref m_processed, increment );
    }

    private long m_total;
    private long m_processed;
  }
}
