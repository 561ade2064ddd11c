/*
 * Exception for unexpected failures inside the component; FileSystemEventsSession wraps exceptions
 * that are not public in it. The constructors cover every mix of message, item and inner
 * exception, and use a fixed default message when none is given.
 */
using System;

namespace Xceed.FileSystem
{
  public class FileSystemInternalException : FileSystemException
  {
    public FileSystemInternalException()
      : base( FileSystemInternalException.m_defaultMessage )
    {
    }

    public FileSystemInternalException( FileSystemItem item )
      : base( FileSystemInternalException.m_defaultMessage, item )
    {
    }

    public FileSystemInternalException( string message )
      : base( message )
    {
    }

    public FileSystemInternalException( string message, FileSystemItem item )
      : base( message, item )
    {
    }

    /// <summary>
    /// Wraps another exception, which stays reachable as InnerException under the default message.
    /// </summary>
    public FileSystemInternalException( Exception inner )
      : base( FileSystemInternalException.m_defaultMessage, inner )
    {
    }

    public FileSystemInternalException( FileSystemItem item, Exception inner )
      : base( FileSystemInternalException.m_defaultMessage, item, inner )
    {
    }

    public FileSystemInternalException( string message, Exception inner )
      : base( message, inner )
    {
    }

    public FileSystemInternalException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
    }

    private const string m_defaultMessage = "An unexpected internal failure occurred in the FileSystem component, or one of its descendants.";
  }
}
