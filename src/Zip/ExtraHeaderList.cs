using System.Collections.Generic;

namespace Xceed.Zip
{
  /// <summary>
  /// The extra fields of an item, or a set of known ones, in order.
  /// </summary>
  internal class ExtraHeaderList : List<ExtraHeader>
  {
    /// <summary>
    /// The first field with the given signature, or null.
    /// </summary>
    public ExtraHeader Find( ushort signature )
    {
      foreach( ExtraHeader header in this )
      {
        if( header.Signature == signature )
          return header;
      }

      return null;
    }
  }
}
