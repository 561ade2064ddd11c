/*
 * Encrypts data in counter mode: the block cipher, run in ECB mode, encrypts an incrementing
 * counter, and the result is XORed into the data. Because of this, the same Encrypt call also
 * decrypts. The keystream position and counter carry over between calls, so data must pass through
 * one instance in stream order.
 */
using System;
using System.Security.Cryptography;

namespace Xceed.Compression
{
  internal class RijndaelCtrMode : IDisposable
  {
    // Methods
    public RijndaelCtrMode(byte[] key, int blockSize)
        : this(null, key, blockSize)
    {
    }

    public RijndaelCtrMode(SymmetricAlgorithm algorithm, byte[] key, int blockSize)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      m_blockSize = 16;

      if (algorithm == null)
      {
        algorithm = new RijndaelManaged();
      }

      m_rijndael = algorithm;
      // blockSize is given in bytes, and the algorithm expects bits.
      m_rijndael.BlockSize = blockSize * 8;
      m_rijndael.Mode = CipherMode.ECB;
      m_rijndaelTransform = m_rijndael.CreateEncryptor( key, null );
      m_blockSize = blockSize;
      m_encryptionBlock = new byte[m_blockSize];

      m_nonce = new byte[m_blockSize];
      // Starting the position at blockSize forces a new keystream block for the first byte. The
      // counter is incremented before it is encrypted, so its first value is 1.
      m_position = blockSize;
    }

    public void Encrypt(byte[] data, int offset, int count)
    {
      count += offset;

      for( int i = offset; i < count; i++ )
      {
        if( this.m_position == this.m_blockSize )
        {
          this.UpdateNonce();
          this.m_position = 0;
        }
        data[ i ] ^= this.m_encryptionBlock[ this.m_position++ ];
      }
    }

    private void UpdateNonce()
    {
      // The counter is little-endian in the first 8 bytes. For example, a first byte of 0xff wraps
      // to 0 and carries into the second byte, while any bytes past 8 stay zero.
      for( int i = 0; i < 8; i++ )
      {
        if( m_nonce[ i ] < 0xff )
        {
          m_nonce[ i ]++;
          break;
        }

        m_nonce[ i ] = 0x00;
      }

      m_rijndaelTransform.TransformBlock( m_nonce, 0, m_nonce.Length, m_encryptionBlock, 0 );
    }

    //
    // IDisposable members
    //

    ~RijndaelCtrMode()
    {
      Dispose( false );
    }

    public void Dispose()
    {
      Dispose( true );

      // Keep the destructor from being called...since we don't need it.
      GC.SuppressFinalize( this );
    }

    protected virtual void Dispose( bool explicitDispose )
    {
      if( m_rijndaelTransform != null )
      {
        m_rijndaelTransform.Dispose();
        m_rijndaelTransform = null;
      }

      // The algorithm is disposed even when the caller supplied it.
      if( m_rijndael != null )
      {
        m_rijndael.Clear();
        m_rijndael.Dispose();
        m_rijndael = null;
      }
    }

    //
    // Fields
    //

    private int m_blockSize;
    private byte[] m_nonce;
    private byte[] m_encryptionBlock;
    private int m_position;
    SymmetricAlgorithm m_rijndael;
    ICryptoTransform m_rijndaelTransform;
  }
}
