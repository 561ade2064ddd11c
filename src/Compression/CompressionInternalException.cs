namespace Xceed.Compression
{
  /// <summary>
  /// Takes only a message; there is no constructor for an inner exception.
  /// </summary>
  public class CompressionInternalException : CompressionException
  {
    public CompressionInternalException( string message )
      : base( message )
    {
    }
  }
}
