using System.IO;

namespace Xceed.Utils.Streams {
    /// <summary>
    /// Passes everything to the inner stream, but closing it leaves the inner stream open.
    /// </summary>
    internal class TransientStream : PassThroughStream {
        #region Constructors

        public TransientStream( Stream innerStream )
            : base( innerStream, false ) {
        }

        #endregion
    } // TransientStream
}
