using System;
using Xceed.FileSystem;

namespace Xceed.Zip
{
  /// <summary>
  /// The zip file's records can't be read as a zip: no end record, a bad signature, an offset out
  /// of the file, or an unknown method.
  /// </summary>
  public class InvalidZipStructureException : FileSystemException
  {
    public InvalidZipStructureException( string message, AbstractFile zipFile, Exception inner )
      : base( message, zipFile, inner )
    {
    }
  }
}
