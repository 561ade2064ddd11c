/*
 * Exception stating that a given name represents a file, carrying that path along with the item
 * and inner exception. The shorter constructors build the message with DefaultMessage, which
 * quotes the path, and forward to the full constructor, which stores the path.
 */
using System;

namespace Xceed.FileSystem
{
  public class ItemIsFileException : FileSystemException
  {
    public ItemIsFileException( string path, FileSystemItem item )
      : this( path, ItemIsFileException.DefaultMessage( path ), item, null )
    {
    }

    public ItemIsFileException( string path, FileSystemItem item, Exception innerException )
      : this( path, ItemIsFileException.DefaultMessage( path ), item, innerException )
    {
    }

    public ItemIsFileException( string path, string message, FileSystemItem item, Exception innerException )
      : base( message, item, innerException )
    {
      this.Path = path;
    }

    public static string DefaultMessage( string path )
    {
      return string.Format(
        "The name '{0}' represents a file.",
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
