/*
 * Contract for storage split across several disks. It gives the storage file, the split size,
 * whether spanning is allowed, and the current and last disk numbers, each paired with a Have
 * flag. DoChangeDisk takes the disk number and storage file by ref, so an implementer may replace
 * both. The two Open methods return streams for writing or reading.
 */
using System;

using Xceed.FileSystem;
using System.IO;
using Xceed.Utils.Streams;

namespace Xceed.Utils.Storage
{
  internal interface ISpannedStorage
  {
    AbstractFile StorageFile
    {
      get;
    }

    UInt64 SplitSize
    {
      get;
    }

    Boolean AllowSpanning
    {
      get;
    }

    UInt32 CurrentDiskNumber
    {
      get;
    }

    Boolean IsOnLastDisk
    {
      get;
    }

    Boolean HaveCurrentDiskNumber
    {
      get;
    }

    UInt32 LastDiskNumber
    {
      get;
    }

    Boolean HaveLastDiskNumber
    {
      get;
    }

    void ChangeDisk(FileSystemEventsSession session, UInt32 diskNumber, DiskRequiredReason reason);
    void DoChangeDisk(FileSystemEventsSession session, ref UInt32 diskNumber, DiskRequiredReason reason, ref AbstractFile storageFile);
    Stream OpenStorageFileForWriting();
    Stream OpenStorageFileForReading();
  }
}
