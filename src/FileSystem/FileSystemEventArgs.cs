/*
 * Base event data shared by the file-system events: a caller-owned UserData object plus the item
 * being processed and its target, all freely settable with no checks.
 */
using System;
using Xceed.FileSystem;

namespace Xceed.FileSystem
{
  public class FileSystemEventArgs : EventArgs
  {
    protected object m_userData;
    protected FileSystemItem m_currentItem;
    protected FileSystemItem m_targetItem;

    public object UserData
    {
      get
      {
        return m_userData;
      }
      set
      {
        m_userData = value;
      }
    }

    /// <summary>
    /// No validation here: null is accepted.
    /// </summary>
    public FileSystemItem CurrentItem
    {
      get
      {
        return m_currentItem;
      }
      set
      {
        m_currentItem = value;
      }
    }

    public FileSystemItem TargetItem
    {
      get
      {
        return m_targetItem;
      }
      set
      {
        m_targetItem = value;
      }
    }
  }
}
