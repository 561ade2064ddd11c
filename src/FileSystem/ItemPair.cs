namespace Xceed.FileSystem
{
  /// <summary>
  /// One unit of work of a session: the item processed and its target, either of which may be null.
  /// </summary>
  public class ItemPair
  {
    public ItemPair( FileSystemItem current, FileSystemItem target )
    {
      this.current = current;
      this.target = target;
    }

    public FileSystemItem current;
    public FileSystemItem target;
  }
}
