namespace Xceed.Utils.Strings
{
  internal static class StringCheck
  {
    /// <summary>
    /// Returns the value, or an empty string in place of null.
    /// </summary>
    public static string ReplaceNull( string value )
    {
      return ( value == null ) ? string.Empty : value;
    }
  }
}
