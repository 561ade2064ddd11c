/*
 * Seek moves by an offset from a System.IO SeekOrigin and returns a long, and SetSize sets the
 * stream's length.
 */
using System.IO;

namespace Xceed.Utils.Threading {
    internal interface ISeekStream {
        #region Methods

        #region Seek
        long Seek(
          long offset,
          SeekOrigin seekOrigin
        );
        #endregion
        #region SetSize
        void SetSize(
          long newSize
        );
        #endregion
        #endregion
    }
    // ISEEKSTREAM INTERFACE
}
