/*
 * Progress sink that receives the input and output sizes as a pair of ulong values.
 */
namespace Xceed.Utils.Threading {

    internal interface ICopyLoopProgressInfo {
        void SetRatioInfo( ulong inSize, ulong outSize );
    }
    // ICOPYLOOPPROGRESSINFO INTERFACE
}
