using System;
using Xceed.FileSystem;

namespace Xceed.Zip
{
  /// <summary>
  /// An encrypted entry was opened without a password, or with one that doesn't decrypt it.
  /// </summary>
  public class InvalidDecryptionPasswordException : FileSystemException
  {
    public InvalidDecryptionPasswordException( string message, AbstractFile zipFile )
      : base( message, zipFile )
    {
    }

    public InvalidDecryptionPasswordException( AbstractFile zipFile, Exception inner )
      : base( "The decryption password is invalid.", zipFile, inner )
    {
    }
  }
}
