/*
 * Thirteen message identifiers, from Success at 0 to Progress at 12, including disk prompt,
 * password, license and overwrite messages.
 */
using System;

namespace Xceed.Zip.Sfx
{
    public enum DialogMessages
    {
        Success,
        Error,
        ErrorCreatingFolder,
        Introduction,
        License,
        DestinationFolder,
        Password,
        InsertLastDisk,
        InsertDisk,
        AbortUnzip,
        CreateFolder,
        Overwrite,
        Progress
    } ;

}
