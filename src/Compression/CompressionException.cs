using System;

namespace Xceed.Compression
{
  /// <summary>
  /// Raised by the codecs, for example on data that is not valid compressed data.
  /// </summary>
  public class CompressionException : System.IO.IOException
  {
    public CompressionException( string message )
      : base( message )
    {
    }

    public CompressionException( string message, Exception innerException )
      : base( message, innerException )
    {
    }
  }
}
