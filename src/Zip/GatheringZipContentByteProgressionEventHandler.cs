using Xceed.FileSystem;

namespace Xceed.Zip {
    /// <summary>
    /// Defines the method that will handle the GatheringZipContentByteProgressionEvent. This event
    /// is raised when the ZipContent is being read to indicate the progression
    /// of the reading action.
    /// </summary>
    public delegate void GatheringZipContentByteProgressionEventHandler( object sender, ByteProgressionEventArgs e );
}
