using System;

namespace Xceed.Utils.Streams {
    /// <summary>
    /// Base of the stream notification arguments. It carries only the caller's UserData, which may
    /// be null.
    /// </summary>
    internal class NotifyStreamArgs : EventArgs {
        #region Constructors

        public NotifyStreamArgs( object userData ) {
            m_userData = userData;
        }

        #endregion

        #region Accessor and Properties

        /// <summary>
        /// The object given to the NotifyStream constructor.
        /// </summary>
        public object UserData {
            get { return m_userData; }
        }

        #endregion

        #region Private Members

        private object m_userData;

        #endregion
    } // NotifyStreamArgs
}
