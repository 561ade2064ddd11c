using System;
using Xceed.FileSystem;

namespace Xceed.Zip
{
  /// <summary>
  /// An I/O failure while a zip file is read or written; the item is the zip file.
  /// </summary>
  public class ZipIOException : FileSystemIOException
  {
    public ZipIOException( AbstractFile zipFile, Exception inner )
      : base( zipFile, inner )
    {
    }

    public ZipIOException( string message, AbstractFile zipFile, Exception inner )
      : base( ( message == null ) ? "An I/O exception occurred while reading from or writing to a zip file." : message, zipFile, inner )
    {
    }
  }
}
