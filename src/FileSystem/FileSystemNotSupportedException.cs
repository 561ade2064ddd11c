/*
 * Exception for an operation the item does not support. Every constructor takes the item; those
 * without a message use a fixed default text, and the inner-exception forms keep the underlying
 * cause.
 */
using System;

namespace Xceed.FileSystem
{
  public class FileSystemNotSupportedException : FileSystemException
  {
    public FileSystemNotSupportedException( FileSystemItem item )
      : base( FileSystemNotSupportedException.m_defaultMessage, item )
    {
    }

    public FileSystemNotSupportedException( string message, FileSystemItem item )
      : base( message, item )
    {
    }

    public FileSystemNotSupportedException( FileSystemItem item, Exception inner )
      : base( FileSystemNotSupportedException.m_defaultMessage, item, inner )
    {
    }

    public FileSystemNotSupportedException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
    }

    private const string m_defaultMessage = "The requested operation is not supported by the item.";
  }
}
