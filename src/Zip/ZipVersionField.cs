using System;

namespace Xceed.Zip {

    /// <summary>
    /// The ZipVersionField specifies in its lowest byte the minimum zip specification
    /// version allowed to extract the file. It also specifies in its highest byte
    /// the operating system used to create the zip entry.
    /// </summary>
    [Flags]
    internal enum ZipVersionField : ushort {
        /// <summary>
        /// The FAT operating system.
        /// </summary>
        OsDos                   = 0x0000,

        /// <summary>
        /// The Windows operating system.
        /// </summary>
        OsWin32                 = 0x0A00,

        /// <summary>
        /// High byte is the host system. Combine one host with one version: OsWin32 | VerZip64 is
        /// 0x0A2D, which is host 10 with 45, or version 4.5.
        /// </summary>
        OsWinZip                = 0x0B00,
        
        /// <summary>
        /// 1.0
        /// </summary>
        VerAny                  = 0x000A,

        /// <summary>
        /// 2.0
        /// </summary>
        VerRecent               = 0x0014,

        /// <summary>
        /// 2.1
        /// </summary>
        VerDeflate64            = 0x0015,

        /// <summary>
        /// 4.5
        /// </summary>
        VerZip64                = 0x002D,

        VerBZip2                = 0x002E,

        /// <summary>
        /// VerLanguageEncoding, VerLZMA and VerPPMd are all 0x003F, which is version 6.3. They
        /// compare equal, and ToString may return any of the three names.
        /// </summary>
        VerLanguageEncoding     = 0x003F,

        VerLZMA                 = 0x003F,

        VerPPMd                 = 0x003F
  }
}
