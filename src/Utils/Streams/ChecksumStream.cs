using System.IO;
using Force.Crc32;

namespace Xceed.Utils.Streams {
    /// <summary>
    /// Computes the checksum of the bytes read or written. Given an expected value, a read that
    /// reaches the end of the data throws when the checksum differs.
    /// </summary>
    internal class ChecksumStream : PassThroughStream {
        #region Constructors

        public ChecksumStream( Stream innerStream, ChecksumType checksumType )
            : base( innerStream, true ) {
            m_checksumType = checksumType;
            // Adler-32 starts at 1 (a = 1, b = 0), and CRC32 starts at 0.
            m_checksum = ( checksumType == ChecksumType.Adler32 ) ? 1u : 0u;
        }

        public ChecksumStream( Stream innerStream, ChecksumType checksumType, int expectedChecksum )
            : this( innerStream, checksumType ) {
            m_expectedChecksum = expectedChecksum;
            m_verify = true;
        }

        #endregion

        #region Accessor and Properties

        /// <summary>
        /// The unsigned value is cast to int, so a checksum above int.MaxValue reads as negative.
        /// The expected value is compared the same way.
        /// </summary>
        public int Checksum {
            get { return ( int )m_checksum; }
        }

        #endregion

        #region Methods

        public static uint CalculateCrc32( byte[] buffer, int offset, int count, uint crc32 ) {
            return Crc32Algorithm.Append( crc32, buffer, offset, count );
        }

        public override int Read( byte[] buffer, int offset, int count ) {
            int read = base.Read( buffer, offset, count );

            // Only the bytes actually read go into the checksum.
            this.Update( buffer, offset, read );

            // The check runs once, at the first zero-byte read with a non-zero count. A zero count
            // is no sign of the end.
            if( ( read == 0 ) && ( count > 0 ) && m_verify ) {
                m_verify = false;

                if( ( int )m_checksum != m_expectedChecksum )
                    throw new IOException( "The checksum of the data read does not match the expected value." );
            }

            return read;
        }

        public override void Write( byte[] buffer, int offset, int count ) {
            // Taken before the write: an inner encryption stream may change the buffer in place.
            this.Update( buffer, offset, count );
            base.Write( buffer, offset, count );
        }

        private void Update( byte[] buffer, int offset, int count ) {
            if( m_checksumType == ChecksumType.CRC32 ) {
                m_checksum = CalculateCrc32( buffer, offset, count, m_checksum );
                return;
            }

            // Adler-32: a sums the bytes and b sums the running a, both mod 65521. For example,
            // bytes 1 and 2 from a = 1, b = 0 give a = 4, b = 6, so the checksum is 0x00060004.
            uint a = m_checksum & 0xFFFF;
            uint b = m_checksum >> 16;

            for( int i = offset; i < offset + count; i++ ) {
                a = ( a + buffer[ i ] ) % 65521;
                // Reducing after each byte keeps both halves below 65521, so b << 16 fits in a
                // uint.
                b = ( b + a ) % 65521;
            }

            m_checksum = ( b << 16 ) | a;
        }

        #endregion

        #region Private Members

        private ChecksumType m_checksumType;
        private uint m_checksum;
        private int m_expectedChecksum;
        private bool m_verify;

        #endregion
    } // ChecksumStream
}
