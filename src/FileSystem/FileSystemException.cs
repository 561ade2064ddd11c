/*
 * Base exception for the file-system component, optionally carrying the item involved; its Message
 * adds the item's type and full name on separate lines.
 */
using System;

namespace Xceed.FileSystem
{
  public class FileSystemException : ApplicationException
  {
    /// <summary>
    /// If reading the item's type or FullName throws, the error is swallowed and only the base
    /// message is returned.
    /// </summary>
    public override string Message
    {
      get
      {
        string baseMessage = base.Message;

        if( this.Item != null )
        {
          try
          {
            return
              baseMessage + Xceed.Utils.Environment.XceedEnvironment.NewLine +
                "Type: " + this.Item.GetType().ToString() + Xceed.Utils.Environment.XceedEnvironment.NewLine +
                "FullName: " + this.Item.FullName;
          }
          catch
          {
          }
        }

        return baseMessage;
      }
    }

    public FileSystemException( string message )
      : base( message )
    {
    }


    public FileSystemException( string message, Exception inner )
      : base( message, inner )
    {
    }

    public FileSystemException( string message, FileSystemItem item )
      : base( message )
    {
      m_item = item;
    }

    public FileSystemException( string message, FileSystemItem item, Exception inner )
      : base( message, inner )
    {
      m_item = item;
    }

    public FileSystemItem Item
    {
      get
      {
        return m_item;
      }
      set
      {
        m_item = value;
      }
    }

    private FileSystemItem m_item;
  }
}
