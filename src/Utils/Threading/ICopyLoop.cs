/*
 * Copies from a sequential reader to a sequential writer, given the input and output sizes and a
 * progress sink.
 */
namespace Xceed.Utils.Threading {

    internal interface ICopyLoop {
        void CopyLoop( ISequentialReadStream inStream, ISequentialWriteStream outStream, ulong inSize, ulong outSize, ICopyLoopProgressInfo progress );
    }
    // ICOPYLOOP INTERFACE
}
