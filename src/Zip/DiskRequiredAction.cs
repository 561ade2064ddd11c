namespace Xceed.Zip
{
  /// <summary>
  /// This enum defines the action to take when the <see cref="Xceed.Zip.ArchiveBase.DiskRequired">DiskRequired</see>
  /// event is raised.
  /// </summary>
  public enum DiskRequiredAction
  {
    /// <summary>
    /// Fail the process.
    /// </summary>
    Fail,
    /// <summary>
    /// Continue the process. This will reattempt the operation that failed and will result in duplicate
    /// <see cref="Xceed.Zip.ArchiveBase.DiskRequired">DiskRequired</see> event if the same operation
    /// fails again.
    /// </summary>
    Continue
  }
}
