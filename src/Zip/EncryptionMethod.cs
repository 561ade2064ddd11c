namespace Xceed.Zip {
    /// <summary>
    /// Specifies the encryption method used for zip entries.
    /// <para>Compatible: The traditional zip encryption method, supported by most zipping tools.</para>
    /// <para>WinZipAes: The AES encryption extension defined by WinZip.</para>
    /// </summary>
    public enum EncryptionMethod {
        /// <summary>
        /// Numbering starts at 1, so default(EncryptionMethod), which is 0, is not a named member.
        /// </summary>
        Compatible = 1,
        WinZipAes = 2
    };
}
