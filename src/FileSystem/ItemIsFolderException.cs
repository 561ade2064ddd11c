/*
 * Exception stating that a given name represents a folder, carrying that path along with the item
 * and inner exception. The shorter constructors build the message with DefaultMessage, which
 * quotes the path, and forward to the full constructor, which stores the path.
 */
using System;

namespace Xceed.FileSystem
{
  public class ItemIsFolderException : FileSystemException
  {
    public ItemIsFolderException( string path, FileSystemItem item )
      : this( path, ItemIsFolderException.DefaultMessage( path ), item, null )
    {
    }

    public ItemIsFolderException( string path, FileSystemItem item, Exception innerException )
      : this( path, ItemIsFolderException.DefaultMessage( path ), item, innerException )
    {
    }

    public ItemIsFolderException( string path, string message, FileSystemItem item, Exception innerException )
      : base( message, item, innerException )
    {
      this.Path = path;
    }

    public static string DefaultMessage( string path )
    {
      return string.Format(
        "The name '{0}' represents a folder.",
        path );
    }

    public string Path
    {
      get
      {
        return m_path;
      }

      set
      {
        m_path = value;
      }
    }

    private string m_path;
  }
}
