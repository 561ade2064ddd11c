using System.Security.Cryptography;

namespace Xceed.Compression
{
  /// <summary>
  /// Lets a caller supply the AES implementation that AesEncryptionStream uses.
  /// </summary>
  public interface IAesAlgorithmManager
  {
    SymmetricAlgorithm CreateAesAlgorithm();
  }
}
