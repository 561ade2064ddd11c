/*
 * Event data reporting progress counted in items over the whole operation, through one
 * ProgressionInfo that must not be null.
 */
using System;
using Xceed.FileSystem;

namespace Xceed.FileSystem
{
  public class ItemProgressionEventArgs : FileSystemEventArgs
  {
    protected ProgressionInfo m_allItems;

    public ProgressionInfo AllItems
    {
      get
      {
        return( m_allItems );
      }
    }

    public ItemProgressionEventArgs( ProgressionInfo allItems )
      : base()
    {
      if( allItems == null )
        throw new ArgumentNullException( "allItems" );

      m_allItems = allItems;
    }
  }
}
