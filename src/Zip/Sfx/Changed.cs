/*
 * Internal handler for a Changed event, taking a sender and a plain EventArgs.
 */
using System;

namespace Xceed.Zip.Sfx {
  internal delegate void ChangedEventHandler( object sender, EventArgs e );
}
