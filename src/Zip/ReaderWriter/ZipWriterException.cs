using System;

namespace Xceed.Zip.ReaderWriter
{
  /// <summary>
  /// The exception ZipWriter throws when an archive can't be written as asked.
  /// </summary>
  public class ZipWriterException : Exception
  {
    public ZipWriterException( string message )
      : base( message )
    {
    }

    public ZipWriterException( string message, Exception innerException )
      : base( message, innerException )
    {
    }
  }
}
