using System;

namespace Xceed.Zip
{
  /// <summary>
  /// Specifies what compression flag is used in zip files and what
  /// features are used.
  /// </summary>
  [Flags]
  internal enum ZipGeneralBitFlags : ushort {
    Encrypted                             = 0x0001,
    /// <summary>
    /// Levels are two-bit codes, not single flags: mask with CompLevelMask, then compare.
    /// NormalCompLevel is 0 and LowestCompLevel equals the mask.
    /// </summary>
    NormalCompLevel                       = 0x0000,
    MaxCompLevel                          = 0x0002,
    LowCompLevel                          = 0x0004,
    LowestCompLevel                       = 0x0006,
    CompLevelMask                         = 0x0006,
    DescriptorHeader                      = 0x0008,
    /// <summary>
    /// Shares 0x0002 with MaxCompLevel; which meaning applies depends on the entry's compression
    /// method.
    /// </summary>
    EndOfStreamMarker                     = 0x0002,
    LanguageEncoding                      = 0x0800,
    /// <summary>
    /// Keeps bits 0 to 12 and drops bits 13 to 15.
    /// </summary>
    UsefulBitsMask                        = 0x1FFF
  }
}
