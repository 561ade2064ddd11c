/*
 * Exception for an operation that needs its item absent but found it existing. Constructors take
 * the item and optionally a message and inner exception; without a message a fixed default is
 * used.
 */
using System;

namespace Xceed.FileSystem
{
  public class ItemAlreadyExistsException : FileSystemException
  {
    public ItemAlreadyExistsException( FileSystemItem item )
      : base( ItemAlreadyExistsException.m_defaultMessage, item )
    {
    }

    public ItemAlreadyExistsException( string message, FileSystemItem item )
      : base( message, item )
    {
    }

    public ItemAlreadyExistsException( FileSystemItem item, Exception inner )
      : base( ItemAlreadyExistsException.m_defaultMessage, item, inner )
    {
    }

    public ItemAlreadyExistsException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
    }

    private const string m_defaultMessage = "Cannot perform the requested operation on an item that exists.";
  }
}
