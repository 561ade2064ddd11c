/*
 * Six property keys valued 0 to 5, with separate keys for EncryptionPassword and
 * DecryptionPassword.
 */
namespace Xceed.Zip {
    /// <summary>
    /// PropertyNames Enumeration
    /// </summary>
    internal enum PropertyNames {
        CompressionMethod,
        CompressionLevel,
        Comment,
        EncryptionMethod,
        EncryptionPassword,
        DecryptionPassword
    };
}
