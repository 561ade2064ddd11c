namespace Xceed.Utils.Storage
{
  /// <summary>
  /// One item of a storage: its full name, where its bytes are stored and what the next update must
  /// do with it.
  /// </summary>
  internal class StorageItem
  {
    public StorageItem( string fullName )
    {
      m_fullName = fullName;
    }

    public string FullName
    {
      get { return m_fullName; }
      set { m_fullName = value; }
    }

    public StorageKey Location
    {
      get { return m_location; }
    }

    public StorageItemState State
    {
      get { return m_state; }
      set { m_state = value; }
    }

    private string m_fullName;
    private StorageKey m_location = new StorageKey();
    private StorageItemState m_state = StorageItemState.UpToDate;
  }
}
