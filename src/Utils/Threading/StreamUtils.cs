/*
 * Repeats a read or write on a stream until the requested count is done and reports short
 * transfers as status codes. ReadStream treats a zero-byte read as end of stream and returns
 * success with the smaller count. The _FALSE and _FAIL variants turn that short count into S_FALSE
 * or E_FAIL. WriteStream fails on a zero-byte write instead of looping forever.
 */
namespace Xceed.Utils.Threading
{
    static class StreamUtils
    {
        const uint kBlockSize = (uint)int.MaxValue + 1; // don't change it

        public static uint ReadStream(ISequentialReadStream stream, byte[] data, int offset, ref uint processedSize)
        {
            // processedSize holds the requested count on input and the count read on output. For
            // example, asking for 10 from a stream that yields 6 and then 0 leaves 6.
            uint size = processedSize;
            processedSize = 0;
            while (size != 0)
            {
                uint curSize = (size < kBlockSize ? size : kBlockSize);
                // The checked cast throws OverflowException if Read returns a negative count.
                uint processedSizeLoc = checked((uint)stream.Read(data, offset, unchecked((int)curSize)));
                processedSize += processedSizeLoc;
                offset += (int)processedSizeLoc;
                size -= processedSizeLoc;
                if (processedSizeLoc == 0)
                    return MyWindows.S_OK;
            }
            return MyWindows.S_OK;
        }

        public static uint ReadStream_FALSE(ISequentialReadStream stream, byte[] data, int offset, uint size)
        {
            uint realProcessedSize = size;
            uint res = StreamUtils.ReadStream(stream, data, offset, ref realProcessedSize);
            if (res != MyWindows.S_OK)
                return res;
            if (size != realProcessedSize)
                return MyWindows.S_FALSE;
            return MyWindows.S_OK;
        }

        public static uint ReadStream_FAIL(ISequentialReadStream stream, byte[] data, int offset, uint size)
        {
            uint realProcessedSize = size;
            uint res = StreamUtils.ReadStream(stream, data, offset, ref realProcessedSize);
            if (res != MyWindows.S_OK)
                return res;
            if (size != realProcessedSize)
                return MyWindows.E_FAIL;
            return MyWindows.S_OK;
        }

        public static uint WriteStream(ISequentialWriteStream stream, byte[] data, int offset, uint size)
        {
            while (size != 0)
            {
                uint curSize = (size < kBlockSize ? size : kBlockSize);
                uint processedSizeLocal = checked((uint)stream.Write(data, offset, unchecked((int)curSize)));
                offset += (int)processedSizeLocal;
                size -= processedSizeLocal;
                // A write that accepts nothing makes no progress, so the loop reports failure
                // here.
                if (processedSizeLocal == 0)
                    return MyWindows.E_FAIL;
            }
            return MyWindows.S_OK;
        }
    }
}
