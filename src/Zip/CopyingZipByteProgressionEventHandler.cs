using Xceed.FileSystem;

namespace Xceed.Zip
{
  /// <summary>
  /// Defines the method that will handle the CopyingZipByteProgressionEvent. This event
  /// is raised when copying bytes to and from the Zip file to indicate the progression
  /// of the copying action.
  /// </summary>
  public delegate void CopyingZipByteProgressionEventHandler( object sender, ByteProgressionEventArgs e );
}
