/*
 * Public handler for configuration changes, taking a sender and a plain EventArgs.
 */
using System;

namespace Xceed.Zip.Sfx
{
  public delegate void ConfigurationChangedEventsHandler( object sender, EventArgs e );
}
