namespace Xceed.Utils.Environment
{
  /// <summary>
  /// The environment values the components read.
  /// </summary>
  internal static class XceedEnvironment
  {
    public static string NewLine
    {
      get
      {
        return System.Environment.NewLine;
      }
    }
  }
}
