/*
 * Two checksum kinds, Adler32 valued 0 and CRC32 valued 1.
 */
namespace Xceed.Utils.Streams {
    internal enum ChecksumType {
        Adler32,
        CRC32
    }
}
