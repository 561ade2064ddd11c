namespace Xceed.Utils.Paths
{
  /// <summary>
  /// The separators of the components' own paths, the same on every platform (a zip archive's
  /// items use them), and path helpers that split on either separator without checking the
  /// characters of the path.
  /// </summary>
  internal static class Path
  {
    public const char DirectorySeparatorChar = '\\';
    public const char AltDirectorySeparatorChar = '/';
    public const string DirectorySeparatorString = "\\";
    public const string AltDirectorySeparatorString = "/";

    /// <summary>
    /// What follows the last separator: "a\b.txt" gives "b.txt".
    /// </summary>
    public static string GetFileNameSimple( string path )
    {
      if( path == null )
        return null;

      return path.Substring( Path.LastSeparatorIndex( path ) + 1 );
    }

    /// <summary>
    /// What precedes the last separator: "a\b.txt" gives "a", "b.txt" gives "".
    /// </summary>
    public static string GetDirectoryNameSimple( string path )
    {
      if( path == null )
        return null;

      int index = Path.LastSeparatorIndex( path );

      return ( index < 0 ) ? string.Empty : path.Substring( 0, index );
    }

    /// <summary>
    /// The file name's last dot and what follows it: "a\b.tar.gz" gives ".gz", "a.b\c" gives "".
    /// </summary>
    public static string GetExtensionSimple( string path )
    {
      string name = Path.GetFileNameSimple( path );

      if( name == null )
        return null;

      int index = name.LastIndexOf( '.' );

      return ( index < 0 ) ? string.Empty : name.Substring( index );
    }

    public static string GetFileNameWithoutExtensionSimple( string path )
    {
      string name = Path.GetFileNameSimple( path );

      if( name == null )
        return null;

      return name.Substring( 0, name.Length - Path.GetExtensionSimple( name ).Length );
    }

    private static int LastSeparatorIndex( string path )
    {
      return path.LastIndexOfAny( new char[] { DirectorySeparatorChar, AltDirectorySeparatorChar } );
    }
  }
}
