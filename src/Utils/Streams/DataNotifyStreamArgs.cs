namespace Xceed.Utils.Streams {
    /// <summary>
    /// The bytes read or about to be written: Buffer from Offset, Count bytes.
    /// </summary>
    internal class DataNotifyStreamArgs : NotifyStreamArgs {
        #region Constructors

        /// <summary>
        /// The array reference is kept without a copy, so a handler sees and may change the same
        /// bytes. Only Count bytes from Offset belong to the data.
        /// </summary>
        public DataNotifyStreamArgs( object userData, byte[] buffer, int offset, int count )
            : base( userData ) {
            m_buffer = buffer;
            m_offset = offset;
            m_count = count;
        }

        #endregion

        #region Accessor and Properties

        public byte[] Buffer {
            get { return m_buffer; }
        }

        public int Offset {
            get { return m_offset; }
        }

        public int Count {
            get { return m_count; }
        }

        #endregion

        #region Private Members

        private byte[] m_buffer;
        private int m_offset;
        private int m_count;

        #endregion
    } // DataNotifyStreamArgs
}
