using System;

namespace Xceed.Utils.Data
{
  /// <summary>
  /// Raised through DataBindingManager.DataChanged, with the manager as the sender.
  /// </summary>
  internal delegate void DataChangedEventHandler( object sender, DataChangedEventArgs e );
}
