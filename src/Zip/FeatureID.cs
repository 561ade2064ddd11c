namespace Xceed.Zip {
    /// <summary>
    /// Specifies different features that are stored in zip file entries 
    /// and define what can be read and extracted.
    /// Deflate64(Enhanced Deflate): Compression method used for the file.
    /// Zip64, needed for input or output files that are > 4Gigabytes.
    /// Spanning, zip file has been split into multiple files.
    /// Sfx, the file is an executable containing sfx code.
    /// ExtraHeaders, the entry uses extra data to store features such as file times,
    ///               unicode file names, etc.
    /// WinZipAes, the entry uses the WinZipAES encryption extensions.
    /// BZip2_BWT, the entry uses the BZip2 or BWT compression method.
    /// PPMd, the entry uses the PPMd compression method.
    /// </summary>
    internal enum FeatureID {
      /// <summary>
      /// Values are explicit, so reordering the source does not change their numbers.
      /// NoFeatureSpecified (0) is the default.
      /// </summary>
      NoFeatureSpecified = 0,
      Deflate64 = 1,
      Zip64 = 2,
      Spanning = 3,
      Sfx = 4,
      ExtraHeaders = 5,
      WinZipAes = 6,
      /// <summary>
      /// BZip2 and BWT share one feature ID, so a check for either of them uses BZip2_BWT.
      /// </summary>
      BZip2_BWT = 7,
      PPMd = 8
    };    // ENUM FEATUREID
}
