/*
 * A 16-bit state in which Clean is 0 and Dirty is 1.
 */
namespace Xceed.Zip {
    internal enum Dirtiness : ushort {
        Clean = 0x0000,
        Dirty = 0x0001,
    }
}
