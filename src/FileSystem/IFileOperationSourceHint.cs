using System.IO;

namespace Xceed.FileSystem
{
  /// <summary>
  /// A file that takes the source of the data written to it, and may write to a given stream or
  /// open only its physical stream.
  /// </summary>
  internal interface IFileOperationSourceHint
  {
    Stream DoOpenWrite( FileSystemEventsSession session, bool overwrite, AbstractFile sourceFileHint, FileShare share, FileOptions fileOptions, bool openPhysicalStreamOnly, Stream outputStream );

    Stream DoCreateWrite( FileSystemEventsSession session, AbstractFile sourceFileHint, FileShare share, FileOptions fileOptions, bool openPhysicalStreamOnly, Stream outputStream );
  }
}
