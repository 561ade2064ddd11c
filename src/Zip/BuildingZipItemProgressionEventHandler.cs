using Xceed.FileSystem;

namespace Xceed.Zip
{
  /// <summary>
  /// Defines the method that will handle the item progression raised while a zip file is being built.
  /// </summary>
  public delegate void BuildingZipItemProgressionEventHandler( object sender, ItemProgressionEventArgs e );
}
