/*
 * Lets a wrapper stream expose the Stream it wraps through a read-only InnerStream property.
 */
using System.IO;

namespace Xceed.Utils.Streams {
    internal interface IPassThroughStream {
        #region Accessor and Properties

        #region InnerStream
        Stream InnerStream {
            get;
        } // INNERSTREAM PROPERTY
        #endregion
        #endregion
    } // IPassThroughStream
}
