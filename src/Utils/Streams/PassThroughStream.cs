using System;
using System.IO;

namespace Xceed.Utils.Streams {
    /// <summary>
    /// Base of the helper streams: every member goes to the inner stream. Whether closing this
    /// stream closes the inner one is chosen by the derived class.
    /// </summary>
    internal abstract class PassThroughStream : Stream, IPassThroughStream {
        #region Constructors

        protected PassThroughStream( Stream innerStream, bool closeInnerStream ) {
            // Refused here so that every member can use the inner stream without a check until
            // Dispose.
            if( innerStream == null )
                throw new ArgumentNullException( "innerStream" );

            m_innerStream = innerStream;
            m_closeInnerStream = closeInnerStream;
        }

        #endregion

        #region Accessor and Properties

        public Stream InnerStream {
            get { return m_innerStream; }
        }

        public override bool CanRead {
            get { return m_innerStream.CanRead; }
        }

        public override bool CanWrite {
            get { return m_innerStream.CanWrite; }
        }

        public override bool CanSeek {
            get { return m_innerStream.CanSeek; }
        }

        public override long Length {
            get { return m_innerStream.Length; }
        }

        public override long Position {
            get { return m_innerStream.Position; }
            set { m_innerStream.Position = value; }
        }

        #endregion

        #region Methods

        public override void Flush() {
            m_innerStream.Flush();
        }

        /// <summary>
        /// Read and Write go straight through; derived classes override them to see the bytes.
        /// </summary>
        public override int Read( byte[] buffer, int offset, int count ) {
            return m_innerStream.Read( buffer, offset, count );
        }

        public override void Write( byte[] buffer, int offset, int count ) {
            m_innerStream.Write( buffer, offset, count );
        }

        public override long Seek( long offset, SeekOrigin origin ) {
            return m_innerStream.Seek( offset, origin );
        }

        public override void SetLength( long value ) {
            m_innerStream.SetLength( value );
        }

        protected override void Dispose( bool disposing ) {
            if( disposing && ( m_innerStream != null ) ) {
                Stream innerStream = m_innerStream;
                // Cleared first, so a second Close does nothing.
                m_innerStream = null;

                // The inner stream is closed only when the derived class asked for it; otherwise
                // it stays open for its owner.
                if( m_closeInnerStream )
                    innerStream.Close();
            }

            // Runs in both cases, including from a finalizer, where disposing is false and the
            // inner stream is left alone.
            base.Dispose( disposing );
        }

        #endregion

        #region Private Members

        private Stream m_innerStream;
        private bool m_closeInnerStream;

        #endregion
    } // PassThroughStream
}
