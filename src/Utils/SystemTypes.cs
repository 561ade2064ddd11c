using System;

namespace Xceed.Utils
{
  /// <summary>
  /// Type objects compared against often, looked up once.
  /// </summary>
  internal class SystemTypes
  {
    public static readonly Type ObjectType = typeof( object );
  }
}
