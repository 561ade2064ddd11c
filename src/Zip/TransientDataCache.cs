/*
 * Tells the object cache how to build a fresh ItemHeader.TransientData, using its parameterless
 * constructor.
 */
using Xceed.Utils.Collections;

namespace Xceed.Zip
{
  class TransientDataCache: ObjectCache<ItemHeader.TransientData>
  {
    protected override ItemHeader.TransientData CreateObject()
    {
      return new ItemHeader.TransientData();
    }
  }
}
