namespace Xceed.FileSystem
{
  /// <summary>
  /// A root folder that groups the changes made between BeginUpdate and EndUpdate.
  /// </summary>
  public interface IBatchUpdateable
  {
    void BeginUpdate();

    void BeginUpdate( FileSystemEvents events, object userData );

    void EndUpdate();

    void EndUpdate( FileSystemEvents events, object userData );
  }
}
