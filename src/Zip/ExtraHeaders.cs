using System;

namespace Xceed.Zip {
    /// <summary>
    /// Specifies which extra headers are stored with zip entries.
    /// </summary>
    [Flags]
    public enum ExtraHeaders {
        /// <summary> No extra header is used.</summary>
        None                    = 0x00000000,
        /// <summary> ZipFile will use Unicode instead of Ansi to encode files in the Zip.</summary>
        Unicode                 = 0x00000001,
        /// <summary> ZipFile will use specific NTFS file time instead of System file time.</summary>
        FileTimes               = 0x00000002,
        /// <summary> ZipFile will use specific Unix file time instead of System file time.</summary>
        ExtendedTimeStamp       = 0x00000004,
        /// <summary> ZipFile will use UTF-8 instead of CodePage to encode file names.</summary>
        UTF8Filename            = 0x00000008,
        /// <summary> ZipFile will use UTF-8 instead of CodePage to encode comments.</summary>
        UTF8Comment             = 0x00000010,
    }
}
