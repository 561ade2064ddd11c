using System;
using System.IO;

namespace Xceed.Utils.Streams {
    /// <summary>
    /// Read-only stream that holds back the last footerLength bytes of the inner stream. Once the
    /// data has been read to its end, GetFooter returns them.
    /// </summary>
    internal class HeaderFooterStream : PassThroughStream {
        #region Constructors

        public HeaderFooterStream( Stream innerStream )
            : this( innerStream, 0, false ) {
        }

        /// <summary>
        /// With footerRequired, an inner stream shorter than the footer is an error.
        /// </summary>
        public HeaderFooterStream( Stream innerStream, int footerLength, bool footerRequired )
            : base( innerStream, true ) {
            if( footerLength < 0 )
                throw new ArgumentOutOfRangeException( "footerLength" );

            m_footerLength = footerLength;
            m_footerRequired = footerRequired;
            // Holds the bytes kept back as a possible footer, never more than footerLength of
            // them.
            m_held = new byte[ footerLength ];
        }

        #endregion

        #region Accessor and Properties

        public int ReservedFooter {
            get { return m_footerLength; }
        }

        public override bool CanWrite {
            get { return false; }
        }

        public override bool CanSeek {
            get { return false; }
        }

        public override long Length {
            get { throw new NotSupportedException(); }
        }

        public override long Position {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The footer is complete only after Read has returned 0. The buffer needs room for
        /// footerLength bytes from offset, and a short stream without footerRequired copies fewer.
        /// </summary>
        public void GetFooter( byte[] buffer, int offset ) {
            Buffer.BlockCopy( m_held, 0, buffer, offset, m_heldCount );
        }

        public override int Read( byte[] buffer, int offset, int count ) {
            // With no footer the stream reads straight through.
            if( m_footerLength == 0 )
                return base.Read( buffer, offset, count );

            // Returns early so that a zero count never reads ahead.
            if( count == 0 )
                return 0;

            // Room for the held bytes plus count new ones, so at most count bytes leave as data.
            byte[] work = new byte[ m_footerLength + count ];
            int filled = m_heldCount;

            Buffer.BlockCopy( m_held, 0, work, 0, m_heldCount );

            // Reads until at least one byte lies before the footer, or the data ends.
            while( filled <= m_footerLength ) {
                int read = base.Read( work, filled, work.Length - filled );

                if( read == 0 )
                    break;

                filled += read;
            }

            // Everything beyond the last footerLength bytes can be returned. For example, with a
            // footer of 4 and a count of 10, 4 held bytes plus 6 read give 6 bytes returned and
            // the last 4 held again.
            int available = Math.Max( 0, filled - m_footerLength );

            // Reached only once the data has ended, when fewer bytes than a whole footer were ever
            // seen.
            if( ( available == 0 ) && m_footerRequired && ( filled < m_footerLength ) )
                throw new IOException( "Unexpected end of stream: the footer is incomplete." );

            m_heldCount = filled - available;
            Buffer.BlockCopy( work, 0, buffer, offset, available );
            Buffer.BlockCopy( work, available, m_held, 0, m_heldCount );

            return available;
        }

        public override void Write( byte[] buffer, int offset, int count ) {
            throw new NotSupportedException( "Cannot write to a HeaderFooterStream." );
        }

        public override long Seek( long offset, SeekOrigin origin ) {
            throw new NotSupportedException( "Cannot seek in a HeaderFooterStream." );
        }

        #endregion

        #region Private Members

        private int m_footerLength;
        private bool m_footerRequired;
        private byte[] m_held;
        private int m_heldCount;

        #endregion
    } // HeaderFooterStream
}
