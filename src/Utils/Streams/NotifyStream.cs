using System.IO;

namespace Xceed.Utils.Streams {
    /// <summary>
    /// Raises an event for each read, each write and the close, with the user data given at
    /// construction.
    /// </summary>
    internal class NotifyStream : PassThroughStream {
        #region Constructors

        public NotifyStream( Stream innerStream, object userData )
            : base( innerStream, true ) {
            m_userData = userData;
        }

        #endregion

        #region Events

        public event ReadingFromStreamEventHandler ReadingFromStream;
        public event WritingToStreamEventHandler WritingToStream;
        public event ClosingStreamEventHandler ClosingStream;

        #endregion

        #region Methods

        public override int Read( byte[] buffer, int offset, int count ) {
            int read = base.Read( buffer, offset, count );

            if( ( read > 0 ) && ( this.ReadingFromStream != null ) )
                this.ReadingFromStream( this, new DataNotifyStreamArgs( m_userData, buffer, offset, read ) );

            return read;
        }

        public override void Write( byte[] buffer, int offset, int count ) {
            // Raised before the write: an inner encryption stream may change the buffer in place.
            if( this.WritingToStream != null )
                this.WritingToStream( this, new DataNotifyStreamArgs( m_userData, buffer, offset, count ) );

            base.Write( buffer, offset, count );
        }

        protected override void Dispose( bool disposing ) {
            bool open = ( this.InnerStream != null );

            // The inner streams are closed (and so flushed) before the handlers are told.
            base.Dispose( disposing );

            if( disposing && open && ( this.ClosingStream != null ) )
                this.ClosingStream( this, new NotifyStreamArgs( m_userData ) );
        }

        #endregion

        #region Private Members

        private object m_userData;

        #endregion
    } // NotifyStream
}
