/*
 * Derives key bytes from a password and salt using the PBKDF2 scheme with HMAC-SHA1, and hands
 * them out as one continuous stream. GetBytes serves requests from a 20-byte buffer and calls
 * UpdateBuffer whenever that buffer is empty. Each refill computes the next numbered block, so
 * successive GetBytes calls continue the same stream rather than restarting it. The password-keyed
 * HMAC, the block counter and the buffer indexes change on every call, so one instance should not
 * be shared between threads without locking.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Xceed.Compression
{
  public class DeriveBytesRfc2898
  {
    // Fields
    private const int BlockSize = 20;
    private HMACSHA1 m_hmacSha1;
    /// <summary>
    /// Block numbers start at 1 and are incremented after each refill.
    /// </summary>
    private int m_block = 1;
    private byte[] m_salt;
    private int m_iterations;
    private byte[] m_buffer;
    private int m_endIndex;
    /// <summary>
    /// The unread bytes lie in m_buffer from m_startIndex up to m_endIndex. Both are zero until the
    /// first refill, so the first GetBytes call always triggers UpdateBuffer.
    /// </summary>
    private int m_startIndex;

    // Methods
    internal static byte[] IntToBigEndianArray(int value)
    {
      // On little-endian machines the four bytes are reversed, so the result is always big-endian.
      // For example, 1 becomes 00 00 00 01.
      byte[] val = BitConverter.GetBytes(value);

      if (BitConverter.IsLittleEndian)
      {
        byte b;
        b = val[3];
        val[3] = val[0];
        val[0] = b;

        b = val[2];
        val[2] = val[1];
        val[1] = b;
      }

      return val;
    }

    /// <summary>
    /// Delegates with 1000 iterations.
    /// </summary>
    public DeriveBytesRfc2898(string password, byte[] salt)
        : this(password, salt, 0x3e8)
    {
    }

    public DeriveBytesRfc2898(String password, byte[] salt, int iterations)
    {
      if (password == null)
      {
        throw new ArgumentNullException("password");
      }
      if (password.Length == 0)
      {
        throw new ArgumentException("The password cannot be empty.");
      }
      if (salt == null)
      {
        throw new ArgumentNullException("salt");
      }
      if (salt.Length == 0)
      {
        throw new ArgumentException("The salt cannot be empty.");
      }
      if (iterations < 10)
      {
        throw new ArgumentOutOfRangeException(
          "Iterations must be greater than 9.");
      }

      byte[] passwordBytes = Encoding.UTF8.GetBytes(password);

      this.m_hmacSha1 = new HMACSHA1(passwordBytes);
      // The salt is copied, so later changes the caller makes to its array do not alter the
      // derived bytes.
      this.m_salt = salt.Clone() as byte[];
      this.m_iterations = iterations;
      this.m_endIndex = this.m_startIndex = 0;
    }

    public byte[] GetBytes(int count)
    {
      if (count <= 0)
      {
        throw new ArgumentOutOfRangeException("count");
      }

      byte[] result = new byte[count];

      int i = 0;
      while (i < count)
      {
        // Trace for count 30 on a new instance: the buffer is empty, so it refills and 20 bytes
        // are copied. A second refill then supplies the last 10, and the other 10 bytes of that
        // block are kept for the next call.
        var chunkSize = count - i;

        // This loop caps chunkSize at the unread byte count. When nothing is left, it refills and
        // resets chunkSize, and the next pass caps it at 20.
        while (chunkSize > this.m_endIndex - this.m_startIndex)
        {
          chunkSize = this.m_endIndex - this.m_startIndex;

          if (chunkSize == 0)
          {
            this.UpdateBuffer();
            chunkSize = count - i; // Ensure that chunkSize is not 0 to avoid an infinite loop.
          }
        }

        Buffer.BlockCopy(this.m_buffer, this.m_startIndex, result, i, chunkSize);
        this.m_startIndex += chunkSize;
        i += chunkSize;
      }

      return result;
    }

    private void UpdateBuffer()
    {
      byte[] block = IntToBigEndianArray(this.m_block++);

      // The first hash covers the salt followed by the big-endian block number.
      this.m_hmacSha1.TransformBlock(this.m_salt, 0, this.m_salt.Length, this.m_salt, 0);
      this.m_hmacSha1.TransformFinalBlock(block, 0, block.Length);
      byte[] finalHash = this.m_hmacSha1.Hash;
      // Initialize resets the HMAC so that the following ComputeHash calls start from a clean
      // state.
      this.m_hmacSha1.Initialize();

      this.m_buffer = finalHash.Clone() as byte[];
      this.m_startIndex = 0;
      this.m_endIndex = DeriveBytesRfc2898.BlockSize;

      // The buffer starts as the first hash. Each further iteration hashes the previous hash and
      // XORs it in, so 1000 iterations mean 999 extra hashes per block.
      var i = 2;
      while (i <= this.m_iterations)
      {
        finalHash = this.m_hmacSha1.ComputeHash(finalHash);
        for (int j = 0; j < DeriveBytesRfc2898.BlockSize; ++j)
        {
          this.m_buffer[j] = (byte)(this.m_buffer[j] ^ finalHash[j]);
        }

        ++i;
      }
    }
  }
}
