/*
 * Event data carrying two byte-progress counters, one for the file in progress and one across all
 * files; both are fixed at construction and exposed read-only.
 */
using System;

namespace Xceed.FileSystem
{
  public class ByteProgressionEventArgs : FileSystemEventArgs
  {
    protected ProgressionInfo m_currentFileBytes;
    protected ProgressionInfo m_allFilesBytes;

    public ProgressionInfo CurrentFileBytes
    {
      get
      {
        return( m_currentFileBytes );
      }
    }

    public ProgressionInfo AllFilesBytes
    {
      get
      {
        return( m_allFilesBytes );
      }
    }

    public ByteProgressionEventArgs( ProgressionInfo currentFileBytes, ProgressionInfo allFilesBytes )
      : base()
    {
      // Both counters are required, so a handler never has to null-check them.
      if( currentFileBytes == null )
        throw new ArgumentNullException( "currentFileBytes" );

      if( allFilesBytes == null )
        throw new ArgumentNullException( "allFilesBytes" );

      m_currentFileBytes = currentFileBytes;
      m_allFilesBytes = allFilesBytes;
    }
  }
}
