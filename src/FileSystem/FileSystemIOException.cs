/*
 * Exception for an I/O failure while reading or writing a file item; the item-and-inner
 * constructor supplies a fixed default message, and the others take the caller's message.
 */
using System;
using Xceed.FileSystem;

namespace Xceed.FileSystem
{
  public class FileSystemIOException : FileSystemException
  {
    public FileSystemIOException( FileSystemItem item, Exception inner )
      : base( FileSystemIOException.m_defaultMessage, item, inner )
    {
    }

    public FileSystemIOException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
    }

    public FileSystemIOException( string message )
      : base( message )
    {
    }

    private const string m_defaultMessage = "An I/O exception occurred while reading from or writing to a file item.";
  }
}
