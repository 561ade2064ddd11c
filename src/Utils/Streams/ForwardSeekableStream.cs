using System;
using System.IO;

namespace Xceed.Utils.Streams {
    /// <summary>
    /// Read stream over a non-seekable stream that seeks forward by reading and dropping bytes.
    /// Seeking backward is not supported.
    /// </summary>
    internal class ForwardSeekableStream : PositionedStream {
        #region Constructors

        public ForwardSeekableStream( Stream innerStream )
            : base( innerStream ) {
        }

        #endregion

        #region Accessor and Properties

        public override bool CanSeek {
            get { return true; }
        }

        /// <summary>
        /// Length comes from the inner stream, so SeekOrigin.End works only where the inner stream
        /// reports a length.
        /// </summary>
        public override long Length {
            get { return this.InnerStream.Length; }
        }

        public override long Position {
            get { return base.Position; }
            set { this.Seek( value, SeekOrigin.Begin ); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Seeking forward reads and drops every byte in between, so the cost grows with the
        /// distance. Seeking to the current position reads nothing.
        /// </summary>
        public override long Seek( long offset, SeekOrigin origin ) {
            long target = offset;

            if( origin == SeekOrigin.Current )
                target += this.Position;
            else if( origin == SeekOrigin.End )
                target += this.Length;

            // Any target before the current position, including a negative one, is refused.
            if( target < this.Position )
                throw new NotSupportedException( "Cannot seek backward in a forward-only stream." );

            byte[] skipped = new byte[ 4096 ];

            while( this.Position < target ) {
                // The loop relies on Read advancing Position. An end before the target throws
                // EndOfStreamException.
                if( this.Read( skipped, 0, ( int )Math.Min( skipped.Length, target - this.Position ) ) == 0 )
                    throw new EndOfStreamException();
            }

            return this.Position;
        }

        #endregion
    } // ForwardSeekableStream
}
