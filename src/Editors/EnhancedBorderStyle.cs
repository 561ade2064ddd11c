using System;

namespace Xceed.Editors
{
  /// <summary>
  /// The border drawn around an editor.
  /// </summary>
  public enum EnhancedBorderStyle
  {
    None = 0,
    FixedSingle = 1,
    Fixed3D = 2
  }
}
