/*
 * Exposes a read-write Transient flag on a stream; each implementer decides what the flag changes.
 */
namespace Xceed.Utils.Streams {
    internal interface ITransientStream {
        #region Accessor and Properties

        #region Transient
        bool Transient {
            get;
            set;
        } // TRANSIENT PROPERTY
        #endregion
        #endregion
    } // ITransientStream
}
