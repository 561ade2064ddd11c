/*
 * Zip compression method codes as 16-bit values; despite the Flags attribute, compare them by
 * equality, since Deflated64 (9) also contains the Deflated bit (8).
 */
using System;

namespace Xceed.Zip
{
  [Flags]
  internal enum ZipCompressionMethod : ushort {
    Stored          = 0,
    Deflated        = 8,
    Deflated64      = 9,
    BZip2           = 12,
    LZMA            = 14,
    BWT             = 18,
    PPMd            = 98,
    Unknown         = 99
  }
}
