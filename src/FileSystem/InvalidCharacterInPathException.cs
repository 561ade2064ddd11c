/*
 * Exception for a path containing a character that the item's class rejects, recording the path,
 * the offending index and the set of invalid characters. The shorter constructors build the
 * message with DefaultMessage and forward everything to the full constructor.
 */
using System;

namespace Xceed.FileSystem
{
  public class InvalidCharacterInPathException : FileSystemException
  {
    public InvalidCharacterInPathException( string path, int invalidCharIndex, char[] invalidChars, FileSystemItem item )
      : this( path, invalidCharIndex, invalidChars, InvalidCharacterInPathException.DefaultMessage( path, invalidCharIndex, item ), item, null )
    {
    }

    public InvalidCharacterInPathException( string path, int invalidCharIndex, char[] invalidChars, FileSystemItem item, Exception innerException )
      : this( path, invalidCharIndex, invalidChars, InvalidCharacterInPathException.DefaultMessage( path, invalidCharIndex, item ), item, innerException )
    {
    }

    public InvalidCharacterInPathException( string path, int invalidCharIndex, char[] invalidChars, string message, FileSystemItem item, Exception innerException )
      : base( message, item, innerException )
    {
      this.Path = path;
      this.InvalidCharIndex = invalidCharIndex;
      this.InvalidChars = invalidChars;
    }

    /// <summary>
    /// Quotes the path, the character at the index and the item's full type name, or "unspecified"
    /// when there is no item; for example, path "a*b" with index 1 names '*'. The index must lie
    /// inside the path or the indexer throws.
    /// </summary>
    public static string DefaultMessage( string path, int invalidCharIndex, FileSystemItem item )
    {
      string itemTypeString;

      if( item != null )
        itemTypeString = item.GetType().FullName;
      else
        itemTypeString = "unspecified";

      char invalidChar = path[ invalidCharIndex ];
      return string.Format(
        "The character '{1}' at index {2} in path '{0}' is invalid for the {3} class.",
        path,
        invalidChar,
        invalidCharIndex,
        itemTypeString );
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

    public char[] InvalidChars
    {
      get
      {
        return m_invalidChars;
      }

      set
      {
        m_invalidChars = value;
      }
    }

    /// <summary>
    /// Read from Path at InvalidCharIndex on each access, so it follows later changes to either
    /// property.
    /// </summary>
    public char InvalidChar
    {
      get
      {
        return this.Path[ this.InvalidCharIndex ];
      }
    }

    public int InvalidCharIndex
    {
      get
      {
        return m_invalidCharIndex;
      }

      set
      {
        m_invalidCharIndex = value;
      }
    }

    private string m_path;
    private int m_invalidCharIndex;
    private char[] m_invalidChars;
  }
}
