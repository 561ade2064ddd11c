/*
 * Disposable reader whose Read fills a slice of a buffer and returns an int count.
 */
using System;
namespace Xceed.Utils.Threading {
    internal interface ISequentialReadStream :
        IDisposable {
        int Read( byte[] buffer, int offset, int count );
    }
    // ISEQUENTIALREADSTREAM INTERFACE
}
