/*
 * Pairs a password and salt, which serve as the cache lookup key, with the keys derived from them.
 * The arrays are stored by reference, so changing them after caching changes the record's place in
 * the sort order.
 */
namespace Xceed.Compression
{
  public class Rfc2898DeriveBytesRecord
  {
    // Fields
    public byte[] Password;
    public byte[] Salt;
    public byte[] EncryptionKey;
    public byte[] AuthenticationKey;
    public byte[] VerifierKey;

    // Methods
    public Rfc2898DeriveBytesRecord(byte[] password)
    {
      this.Password = password;
    }

    public Rfc2898DeriveBytesRecord(byte[] password, int saltLength)
    {
      this.Password = password;
      // The salt is zero-filled and only its length is meaningful.
      this.Salt = new byte[saltLength];
    }

    public Rfc2898DeriveBytesRecord(byte[] password, byte[] salt)
    {
      this.Password = password;
      this.Salt = salt;
    }
  }
}
