/*
 * Handler for the DiskRequired event, taking the sender and a DiskRequiredEventArgs.
 */
namespace Xceed.Zip
{
  public delegate void DiskRequiredEventHandler(object sender, DiskRequiredEventArgs e);
}
