/*
 * Handler for data written to a stream, taking the sender and a DataNotifyStreamArgs.
 */
namespace Xceed.Utils.Streams {
    internal delegate void WritingToStreamEventHandler( object sender, DataNotifyStreamArgs args );
}
