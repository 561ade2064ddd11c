/*
 * Exception for an operation refused because the item has the read-only attribute, carrying the
 * item and optionally a message and inner exception; without a message a fixed default text is
 * used.
 */
using System;

namespace Xceed.FileSystem
{
  public class ItemIsReadOnlyException : FileSystemException
  {
    public ItemIsReadOnlyException( FileSystemItem item )
      : base( ItemIsReadOnlyException.m_defaultMessage, item )
    {
    }

    public ItemIsReadOnlyException( string message, FileSystemItem item )
      : base( message, item )
    {
    }

    public ItemIsReadOnlyException( FileSystemItem item, Exception inner )
      : base( ItemIsReadOnlyException.m_defaultMessage, item, inner )
    {
    }

    public ItemIsReadOnlyException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
    }

    private const string m_defaultMessage = "Cannot perform the requested operation on an item that has the read-only attribute.";
  }
}
