/// <summary>
/// Version constants shared by the licence classes.
/// </summary>
internal static class _XceedVersionInfo
{
  /// <summary>
  /// The oldest version whose keys the current version still accepts.
  /// </summary>
  public const string DMSMinVersion = "6.0";
}
