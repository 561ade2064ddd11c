/*
 * Adapts a Stream to ISequentialWriteStream: Write hands every byte straight to the stream, and
 * Dispose closes that stream, so the adapter owns it.
 */
using System;
using System.IO;

namespace Xceed.Utils.Threading {
    /// <summary>
    /// Presents a Stream as an ISequentialWriteStream. Disposing it closes the stream.
    /// </summary>
    internal class GenericSequentialWriteStream : ISequentialWriteStream {
        public GenericSequentialWriteStream( Stream stream ) {
            if( stream == null )
                throw new ArgumentNullException( "stream" );

            m_stream = stream;
        }

        public int Write( byte[] buffer, int offset, int count ) {
            m_stream.Write( buffer, offset, count );
            // Stream.Write either writes all count bytes or throws, so the full count is returned.
            return count;
        }

        public void Dispose() {
            m_stream.Close();
        }

        Stream m_stream;
    }
}
