namespace Xceed.Zip
{
    /// <summary>
    /// Specifies whether a DirectoryItem/FileItem object creates a
    /// folder entry in the zip file.  
    /// </summary>
    public enum FolderPersistence {
        /// <summary>
        /// NotPersisted is 0, so an unset value means no folder entry.
        /// </summary>
        NotPersisted,
        Persisted
    }
}
