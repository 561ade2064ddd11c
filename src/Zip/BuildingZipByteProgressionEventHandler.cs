using Xceed.FileSystem;

namespace Xceed.Zip
{
  /// <summary>
  /// Defines the method that will handle the byte progression raised while a zip file is being built.
  /// </summary>
  public delegate void BuildingZipByteProgressionEventHandler( object sender, ByteProgressionEventArgs e );
}
