using System;
using System.IO;

namespace Xceed.Utils.Streams {
    /// <summary>
    /// Gives a Position to a stream that has none: the count of bytes read or written through it.
    /// </summary>
    internal class PositionedStream : PassThroughStream {
        #region Constructors

        public PositionedStream( Stream innerStream )
            : base( innerStream, true ) {
        }

        #endregion

        #region Accessor and Properties

        public override bool CanSeek {
            get { return false; }
        }

        /// <summary>
        /// Length is the number of bytes passed through so far, the same value as Position.
        /// </summary>
        public override long Length {
            get { return m_position; }
        }

        public override long Position {
            get { return m_position; }
            set { throw new NotSupportedException( "Cannot seek in a PositionedStream." ); }
        }

        #endregion

        #region Methods

        public override int Read( byte[] buffer, int offset, int count ) {
            int read = base.Read( buffer, offset, count );

            // A read can return fewer bytes than asked for. At the end of the stream it returns 0
            // and leaves the position unchanged.
            m_position += read;
            return read;
        }

        public override void Write( byte[] buffer, int offset, int count ) {
            base.Write( buffer, offset, count );
            // The count is added only after base.Write returns, so a write that throws is not
            // counted.
            m_position += count;
        }

        public override long Seek( long offset, SeekOrigin origin ) {
            throw new NotSupportedException( "Cannot seek in a PositionedStream." );
        }

        #endregion

        #region Private Members

        private long m_position;

        #endregion
    } // PositionedStream
}
