/*
 * 32-bit attribute bit flags. Normal is 0, so test it by equality rather than as a bit, and the
 * values 64 and 128 are not declared.
 */
using System;

namespace Xceed.Zip
{
  [Flags]
  internal enum ZipDOSAttributes : uint
  {
    Normal = 0,
    ReadOnly = 1,
    Hidden = 2,
    System = 4,
    Volume = 8,
    Directory = 16,
    Archive = 32,
    Temporary = 256,
    SparseFile = 512,
    ReparsePoint = 1024,
    Compressed = 2048,
    Offline = 4096,
    NotContentIndexed = 8192,
    Encrypted = 16384
  }
}
