namespace Xceed.FileSystem
{
  /// <summary>
  /// Selects the items that an operation processes.
  /// </summary>
  public abstract class Filter
  {
    public abstract bool IsItemMatching( FileSystemItem item );

    /// <summary>
    /// True when the item matches every filter; a null or empty list matches all items.
    /// </summary>
    public static bool IsItemMatchingAll( FileSystemItem item, Filter[] filters )
    {
      if( filters != null )
      {
        foreach( Filter filter in filters )
        {
          if( !filter.IsItemMatching( item ) )
            return false;
        }
      }

      return true;
    }
  }
}
