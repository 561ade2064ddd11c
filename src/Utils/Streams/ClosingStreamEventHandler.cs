/*
 * Handler signature for a stream-closing notification, taking the sender and a NotifyStreamArgs.
 */
namespace Xceed.Utils.Streams {
    internal delegate void ClosingStreamEventHandler( object sender, NotifyStreamArgs args );
}
