/*
 * Ties a ZipItemHandler to the generic storage handler token, adding no behavior of its own.
 */
using Xceed.Utils.Storage;

namespace Xceed.Zip
{
  internal sealed class ZipItemHandlerToken : StorageItemHandlerToken<ZipItemHandler>
  {
    public ZipItemHandlerToken( ZipItemHandler itemHandler )
      : base( itemHandler )
    {
    }
  }
}
