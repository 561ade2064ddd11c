/*
 * Exception for an operation on an item that does not exist, carrying the item and optionally a
 * message and inner exception; the item-only constructor chains through the message constructor
 * with the default text.
 */
using System;

namespace Xceed.FileSystem
{
  public class ItemDoesNotExistException : FileSystemException
  {
    public ItemDoesNotExistException( FileSystemItem item )
      : this( ItemDoesNotExistException.m_defaultMessage, item )
    {
    }

    public ItemDoesNotExistException( string message, FileSystemItem item )
      : base( message, item )
    {
    }

    public ItemDoesNotExistException( FileSystemItem item, Exception inner )
      : base( ItemDoesNotExistException.m_defaultMessage, item, inner )
    {
    }

    public ItemDoesNotExistException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
    }

    private const string m_defaultMessage = "Cannot perform the requested operation on an item that does not exist.";
  }
}
