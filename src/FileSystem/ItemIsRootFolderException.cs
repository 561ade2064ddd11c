/*
 * Exception for an operation that a root folder cannot undergo, carrying the item and optionally a
 * message and inner exception; without a message a fixed default text is used.
 */
using System;

namespace Xceed.FileSystem
{
  public class ItemIsRootFolderException : FileSystemException
  {
    public ItemIsRootFolderException( FileSystemItem item )
      : base( ItemIsRootFolderException.m_defaultMessage, item )
    {
    }

    public ItemIsRootFolderException( string message, FileSystemItem item )
      : base( message, item )
    {
    }

    public ItemIsRootFolderException( FileSystemItem item, Exception inner )
      : base( ItemIsRootFolderException.m_defaultMessage, item, inner )
    {
    }

    public ItemIsRootFolderException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
    }

    private const string m_defaultMessage = "Cannot perform the requested operation on an item that is a root folder.";
  }
}
