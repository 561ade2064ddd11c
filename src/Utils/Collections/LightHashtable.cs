using System;
using System.Collections;

namespace Xceed.Utils.Collections
{
  /// <summary>
  /// Small dictionary for objects that hold only a few entries, such as the settings of a report
  /// style. It starts with the smallest table, and Clone keeps the LightHashtable type.
  /// </summary>
  public class LightHashtable : Hashtable
  {
    public LightHashtable()
      : base( 0 )
    {
    }

    /// <summary>
    /// Copies the entries one by one; keys and values themselves are shared, not cloned.
    /// </summary>
    public override object Clone()
    {
      LightHashtable clone = new LightHashtable();

      foreach( DictionaryEntry entry in this )
        clone[ entry.Key ] = entry.Value;

      return clone;
    }
  }
}
