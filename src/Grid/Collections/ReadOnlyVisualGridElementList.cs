using System;
using System.Collections;

namespace Xceed.Grid.Collections
{
  /// <summary>
  /// A fixed list of grid elements, such as the rows displayed at one moment.
  /// </summary>
  public class ReadOnlyVisualGridElementList : ReadOnlyCollectionBase
  {
    internal ReadOnlyVisualGridElementList( ICollection elements )
    {
      this.InnerList.AddRange( elements );
    }

    public VisualGridElement this[ int index ]
    {
      get
      {
        return ( VisualGridElement )this.InnerList[ index ];
      }
    }
  }
}
