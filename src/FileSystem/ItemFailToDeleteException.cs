/*
 * Exception for an item that could not be deleted; its default message refers to a move operation,
 * and the message overloads replace that text.
 */
using System;

namespace Xceed.FileSystem
{
  public class ItemFailToDeleteException : FileSystemException
  {
    public ItemFailToDeleteException( FileSystemItem item )
      : base( ItemFailToDeleteException.m_defaultMessage, item )
    {
    }

    public ItemFailToDeleteException( string message, FileSystemItem item )
      : base( message, item )
    {
    }

    public ItemFailToDeleteException( FileSystemItem item, Exception inner )
      : base( ItemFailToDeleteException.m_defaultMessage, item, inner )
    {
    }

    public ItemFailToDeleteException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
    }

    private const string m_defaultMessage = "Could not delete file during move operation.";
  }
}
