namespace Xceed.Zip {
    /// <summary>
    /// Specifies format used by Zip to create spanned file names.
    /// The XceedZipActiveX naming convention is, "MyZippedFile.zip", "MyZippedFile.zip.001", "MyZippedFile.zip.002", etc
    /// The WinZip and PkZip naming conventions are, "MyZippedFile.zip", "MyZippedFile.z01", "MyZippedFile.z02", etc.
    /// </summary>
    public enum SplitNameFormat {
        /// <summary>
        /// None is 0 and the default. PkZip and WinZip both give .z01-style part names.
        /// </summary>
        None,
        XceedZipActiveX,
        PkZip,
        WinZip
    };
}
