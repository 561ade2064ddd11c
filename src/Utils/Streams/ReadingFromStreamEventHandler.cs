/*
 * Handler for data read from a stream, taking the sender and a DataNotifyStreamArgs.
 */
namespace Xceed.Utils.Streams {
    internal delegate void ReadingFromStreamEventHandler( object sender, DataNotifyStreamArgs args );
}
