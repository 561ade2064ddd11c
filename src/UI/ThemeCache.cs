using System;

namespace Xceed.UI
{
  /// <summary>
  /// The shared theme instances.
  /// </summary>
  public sealed class ThemeCache
  {
    public static readonly Theme WindowsClassic = new Theme( false );

    private ThemeCache()
    {
    }
  }
}
