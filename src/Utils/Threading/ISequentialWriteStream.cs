/*
 * Disposable writer whose Write takes a slice of a buffer and, unlike Stream.Write, returns an
 * int.
 */
using System;

namespace Xceed.Utils.Threading {
    internal interface ISequentialWriteStream :
        IDisposable {
        int Write( byte[] buffer, int offset, int count );
    }
    // ISEQUENTIALWRITESTREAM INTERFACE
}
