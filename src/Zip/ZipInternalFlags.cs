using System;

namespace Xceed.Zip
{
  /// <summary>
  /// Specifies the internal file attributes of zip entries.
  /// </summary>
  [Flags]
  internal enum ZipInternalFlags : ushort
  {
    /// <summary>
    /// Bit 0 of the two-byte internal file attributes field.
    /// </summary>
    TextFile                             = 0x0001
  }
}
