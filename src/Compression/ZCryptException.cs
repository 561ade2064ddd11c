using System;

namespace Xceed.Compression
{
  /// <summary>
  /// Raised when the traditional zip encryption header does not match the password.
  /// </summary>
  public class ZCryptException : EncryptionException
  {
    public ZCryptException( string message )
      : base( message, ( Exception )null )
    {
    }
  }
}
