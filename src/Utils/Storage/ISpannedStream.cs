/*
 * A pass-through, transient stream over spanned storage that carries its event session, its
 * storage and its disk number, a ChangeDisk call, and the AllowBreak, WriteNoBreak and Lock
 * controls.
 */
using System;
using System.IO;
using Xceed.Utils.Streams;
using Xceed.FileSystem;

namespace Xceed.Utils.Storage
{
  internal interface ISpannedStream : IPassThroughStream, ITransientStream
  {
    FileSystemEventsSession Session
    {
      get;
    }

    ISpannedStorage Storage
    {
      get;
    }

    bool AllowBreak
    {
      get;
      set;
    }

    void WriteNoBreak(Stream outerStream, byte[] buffer, int offset, int count);
    void Lock(long lockCount);

    UInt32 DiskNumber
    {
      get;
    }

    void ChangeDisk(UInt32 diskNumber, DiskRequiredReason reason);
  }
}
