/*
 * Reports encryption failures. It derives from IOException, so handlers for stream I/O errors also
 * catch it, and two of its constructors build the message with string.Format.
 */
using System;

namespace Xceed.Compression
{
    public class EncryptionException : System.IO.IOException
    {
        public EncryptionException( string format, params object[] arg0 ) :
            base( string.Format( format, arg0 ) )
        {
        }

        public EncryptionException( string message, Exception innerException ) : 
            base( message, innerException )
        {
        }

        public EncryptionException( string format, Exception innerException, params object[] arg0 ) :
            base( string.Format( format, arg0 ), innerException )
        {
        }
    }
}
