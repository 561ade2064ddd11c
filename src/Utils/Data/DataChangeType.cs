using System;

namespace Xceed.Utils.Data
{
  /// <summary>
  /// Reset means that the whole list and its fields must be read again.
  /// </summary>
  internal enum DataChangeType
  {
    Reset,
    ItemAdded,
    ItemDeleted,
    ItemChanged,
    ItemMoved
  }
}
