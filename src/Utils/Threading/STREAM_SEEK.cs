/*
 * Seek origins Set, Current and End, valued 0, 1 and 2 as in COM's STREAM_SEEK.
 */
namespace Xceed.Utils.Threading {
    internal enum STREAM_SEEK {
        STREAM_SEEK_SET,
        STREAM_SEEK_CUR,
        STREAM_SEEK_END
    }
}
