using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xceed.Utils.Exceptions;
using Xceed.Utils.Streams;

namespace Xceed.Compression
{
   // A stream that encrypts through the Aes algorithm (Rijndael is used internally).
   // Let this algorithm derive the key bytes from the suppplied password with a common salt.
   // Then, will generate the relevant keys, encryption, authentication and verifier, as defined in the WinZip Aes specification.
  public class AesEncryptionStream : Stream, IPassThroughStream, ITransientStream
  {
    #region Constants

    /// <summary>
    /// Only the first 10 bytes of the HMAC-SHA1 hash are written and compared.
    /// </summary>
    public const int AuthenticationCodeLength = 10;

    #endregion

    #region Fields

    private bool m_disposed;
    private Stream m_innerStream;
    private bool m_transient;
    private HeaderFooterStream m_footerStream;
    private RijndaelCtrMode m_rijndael;
    private HMACSHA1 m_hmacSha1;
    private bool m_computeAuthenticationCode;
    private bool m_autoVerifyAuthenticationValue;
    /// <summary>
    /// The key is kept only so that the AuthenticationKey property can return it.
    /// </summary>
    private byte[] m_authenticationKey; // usefull only for testing.
    /// <summary>
    /// When writing, the salt and verifier are held here and reach the inner stream only at the
    /// first nonempty Write.
    /// </summary>
    private MemoryStream m_header;

    #endregion

    #region Constructors

    // Initialize a new instance of AesEncryptionStream by specifying an existing stream,
    // password and encryption strength.
    // Note: The other constructors allow for more configurability.
    public AesEncryptionStream( Stream innerStream, string password, int strength, bool writing )
      : this( innerStream, null, null, password, strength, writing, true )
    {
    }

    public AesEncryptionStream( Stream innerStream,
      IAesAlgorithmManager aesAlgorithmManager, string password,
      int strength, bool writing )
      : this( innerStream, aesAlgorithmManager, null, password, strength, writing, true )
    {
    }

    public AesEncryptionStream( Stream innerStream,
      Rfc2898DeriveBytesManager rfc2898DeriveBytesManager,
      string password,
      int strength, bool writing )
      : this( innerStream, null, rfc2898DeriveBytesManager, password, strength, writing, true )
    {
    }

    public AesEncryptionStream( Stream innerStream,
      Rfc2898DeriveBytesManager rfc2898DeriveBytesManager,
      string password, Encoding passwordEncoding,
      int strength, bool writing )
      : this( innerStream, null, rfc2898DeriveBytesManager, password, passwordEncoding, strength, writing, true )
    {
    }

    public AesEncryptionStream( Stream innerStream,
      Rfc2898DeriveBytesManager rfc2898DeriveBytesManager,
      string password, Encoding passwordEncoding,
      int strength, bool writing,
      bool computeAuthenticationCode )
      : this( innerStream, null, rfc2898DeriveBytesManager, password, passwordEncoding, strength, writing, computeAuthenticationCode )
    {
    }

    public AesEncryptionStream( Stream innerStream,
      IAesAlgorithmManager aesAlgorithmManager,
      Rfc2898DeriveBytesManager rfc2898DeriveBytesManager,
      string password,
      int strength, bool writing )
      : this( innerStream, aesAlgorithmManager, rfc2898DeriveBytesManager, password, strength, writing, true )
    {
    }

    public AesEncryptionStream( Stream innerStream,
      IAesAlgorithmManager aesAlgorithmManager,
      Rfc2898DeriveBytesManager rfc2898DeriveBytesManager,
      string password, Encoding passwordEncoding,
      int strength, bool writing )
      : this( innerStream, aesAlgorithmManager, rfc2898DeriveBytesManager, password, passwordEncoding, strength, writing, true )
    {
    }

    // ZipWriterEntry calls this contructor to write password encrypted entries with computeAuthenticationCode = false.
    public AesEncryptionStream( Stream innerStream, string password,
      int strength, bool writing, bool computeAuthenticationCode )
      : this( innerStream, null, null, password, strength, writing, computeAuthenticationCode )
    {
    }

    public AesEncryptionStream( Stream innerStream,
      Rfc2898DeriveBytesManager rfc2898DeriveBytesManager,
      string password,
      int strength, bool writing, bool computeAuthenticationCode )
      : this( innerStream, null, rfc2898DeriveBytesManager, password, strength, writing, computeAuthenticationCode )
    {
    }

    public AesEncryptionStream( Stream innerStream,
      IAesAlgorithmManager aesAlgorithmManager,
      Rfc2898DeriveBytesManager rfc2898DeriveBytesManager,
      string password,
      int strength, bool writing, bool computeAuthenticationCode )
      : this( innerStream, aesAlgorithmManager, rfc2898DeriveBytesManager, password, null, strength, writing, computeAuthenticationCode )
    {
    }

    // ZipWriterEntry will call this constructor to write password encrypted entries with computeAuthenticationCode = false.
    public AesEncryptionStream( Stream innerStream,
      IAesAlgorithmManager aesAlgorithmManager,
      Rfc2898DeriveBytesManager rfc2898DeriveBytesManager,
      string password, Encoding passwordEncoding,
      int strength, bool writing, bool computeAuthenticationCode )
    {
      if( innerStream == null )
        throw new ArgumentException( "innerStream" );

      if( writing && ( !innerStream.CanWrite ) )
        throw new ArgumentException( "The inner stream must be writable.", "innerStream" );

      if( !writing && ( !innerStream.CanRead ) )
        throw new ArgumentException( "The inner stream must be readable.", "innerStream" );

      if( password == null )
        throw new ArgumentNullException( "password" );

      if( password.Length == 0 )
        throw new ArgumentException( "The password cannot be empty.", "password" );

      // Pre-check the strength for an ArgumentException instead of EncryptionException.
      if( ( strength != 128 ) && ( strength != 192 ) && ( strength != 256 ) )
        throw new ArgumentException( "The strength must be 128, 192 or 256.", "strength" );

      m_innerStream = innerStream;
      m_autoVerifyAuthenticationValue = true;

      // Salt length is half the key length: 128 bits gives 8 bytes of salt and a 16-byte key.
      int saltLength = strength / 16; // ( strength / 8 ) / 2
      int keyLength = strength / 8;

      Rfc2898DeriveBytesRecord rfc2898DeriveBytesRecord = null;
      bool cachedInformation = false;

      if( passwordEncoding == null )
        passwordEncoding = Encoding.UTF8;

      byte[] passwordBytes = passwordEncoding.GetBytes( password );

      if( writing )
      {
        // Each stream written gets a fresh salt, so no two entries share a keystream; the cache
        // serves reading only.
        rfc2898DeriveBytesRecord = new Rfc2898DeriveBytesRecord( passwordBytes, saltLength );
      }

      // Initialize the AES engine.
      // Note: We cannot inline the using(type){...} statements because they are interpreted by the compiler
      //       to generate a try{...} finally(Dispose){...} constructors that would Dispose the InnerStream.

      if( writing )
      {
        if( !cachedInformation )
        {
          // Fill the salt with random values.
          // Note: We must not use System.Random, because it generates
          //       a distribution containing predictable patterns and
          //       outliers for security-related purposes.
          RNGCryptoServiceProvider randomProvider = new RNGCryptoServiceProvider();
          // Fills the record's salt in place, so it must already be allocated at saltLength
          // bytes.
          randomProvider.GetBytes( rfc2898DeriveBytesRecord.Salt );
        }

        m_header = new MemoryStream();
        m_header.Write( rfc2898DeriveBytesRecord.Salt, 0, saltLength );
      }
      else
      {
        // Read the salt from the input stream.
        byte[] salt = new byte[ saltLength ];

        // Read may return fewer bytes than asked, so it loops until the whole salt has been read.
        for( int saltIndex = 0; saltIndex < saltLength; )
        {
          int byteCount = innerStream.Read( salt, saltIndex, saltLength - saltIndex );
          if( byteCount == 0 )
            throw new IOException( "Unexpected end of stream while reading encrypted stream." );

          saltIndex += byteCount;
        }

        if( rfc2898DeriveBytesManager != null )
        {
          cachedInformation = rfc2898DeriveBytesManager.ObtainRfc2898DeriveBytesData(
            passwordBytes, salt, out rfc2898DeriveBytesRecord );
        }
        else
          rfc2898DeriveBytesRecord = new Rfc2898DeriveBytesRecord( passwordBytes, salt );
      }

      if( !cachedInformation )
      {
        // The iteration count and the order of the three GetBytes calls set which key bytes go
        // where; writer and reader must match.
        Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(
          passwordBytes, rfc2898DeriveBytesRecord.Salt, 1000 );

        rfc2898DeriveBytesRecord.EncryptionKey = rfc2898DeriveBytes.GetBytes( keyLength );
        rfc2898DeriveBytesRecord.AuthenticationKey = rfc2898DeriveBytes.GetBytes( keyLength );
        // The 2-byte verifier lets a wrong password be detected before any data is decrypted.
        rfc2898DeriveBytesRecord.VerifierKey = rfc2898DeriveBytes.GetBytes( 2 );

        // Cache this information, once the keys are filled.
        if( !writing && ( rfc2898DeriveBytesManager != null ) )
          rfc2898DeriveBytesManager.CacheRfc2898DeriveBytesData( rfc2898DeriveBytesRecord );
      }

      byte[] encryptionKey = rfc2898DeriveBytesRecord.EncryptionKey;
      byte[] authenticationKey = rfc2898DeriveBytesRecord.AuthenticationKey;
      byte[] verifierKey = rfc2898DeriveBytesRecord.VerifierKey;

      if( writing )
      {
        // Write the verifier.
        m_header.Write( verifierKey, 0, verifierKey.Length );
      }
      else
      {
        byte[] verifier = new byte[ 2 ];
        int verifierByteCount = innerStream.Read( verifier, 0, 2 );

        // A short read of one byte is retried once for the second byte.
        if( verifierByteCount == 1 ) // If 1 byte was read, continue reading until 2 bytes have been read.
          verifierByteCount = innerStream.Read( verifier, 1, 1 );

        // Only a zero-byte read is rejected here.
        if( verifierByteCount == 0 )
          throw new IOException( "Unexpected end of stream while reading encrypted stream." );

        // Compare the verifier.
        if( ( verifierKey[ 0 ] != verifier[ 0 ] ) || ( verifierKey[ 1 ] != verifier[ 1 ] ) )
          throw new EncryptionException( "The provided password does not match the verifier key." );
      }

      SymmetricAlgorithm baseSymmetricAlgorithm = null;
      if( aesAlgorithmManager != null )
        baseSymmetricAlgorithm = aesAlgorithmManager.CreateAesAlgorithm();

      // Create a Rijndael instance in counter mode, using the encryption key.
      m_rijndael = new RijndaelCtrMode( baseSymmetricAlgorithm, encryptionKey, 16 );

      if( !writing )
      {
        if( computeAuthenticationCode )
          m_footerStream = new HeaderFooterStream( m_innerStream, AuthenticationCodeLength, true );
        else
          m_footerStream = new HeaderFooterStream( m_innerStream );
      }

      if( computeAuthenticationCode )
        m_hmacSha1 = new HMACSHA1( authenticationKey );

      m_computeAuthenticationCode = computeAuthenticationCode;
      m_authenticationKey = authenticationKey;
    }

    #endregion

    #region Properties

    // Return the inner stream.
    public Stream InnerStream
    {
      get
      {
        return m_innerStream;
      }
    }

    // Gets or sets a value that determines if this stream will be closed when the reader/writer that owns it is closed.
    public bool Transient
    {
      get
      {
        return m_transient;
      }
      set
      {
        m_transient = value;
      }
    }

    // Expose AuthenticationKey for testing.
    public byte[] AuthenticationKey
    {
      get
      {
        return m_authenticationKey;
      }
    }

    // ZipWriterEntry need AutoVerifyAuthenticationValue to be false.
    public bool AutoVerifyAuthenticationValue
    {
      get
      {
        return m_autoVerifyAuthenticationValue;
      }
      set
      {
        m_autoVerifyAuthenticationValue = value;
      }
    }

    public override bool CanRead
    {
      get
      {
        // Only reading streams create a footer stream, so its presence tells the direction.
        return ( m_footerStream != null );
      }
    }

    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return ( m_footerStream == null );
      }
    }

    // Always throws not supported exceptions.
    // Required because this Stream inherits from System.IO.Stream.
    public override long Length
    {
      get
      {
        throw new NotSupportedException( "Cannot return the length of an AesEncryptionStream." );
      }
    }

    // Always throws not supported exceptions.
    // Required because this Stream inherits from System.IO.Stream.
    public override long Position
    {
      get
      {
        throw new NotSupportedException( "Cannot return the position of an AesEncryptionStream." );
      }
      set
      {
        throw new NotSupportedException( "Cannot seek in an AesEncryptionStream." );
      }
    }

    #endregion

    #region Methods

    #region Common Methods

    public override void Flush()
    {
      if( m_footerStream == null )
        m_innerStream.Flush();
      else
        m_footerStream.Flush();
    }

    public override int Read( byte[] buffer, int offset, int count )
    {
      int byteCount;
      // Without authentication, reading goes straight to the inner stream and no footer is held
      // back.
      if( m_computeAuthenticationCode )
      {
        if( m_footerStream == null )
          throw new NotSupportedException( "Cannot read from this stream. The footer stream has not been initialized." );

        byteCount = m_footerStream.Read( buffer, offset, count );
      }
      else
        byteCount = m_innerStream.Read( buffer, offset, count );

      if( byteCount > 0 )
      {
        if( m_computeAuthenticationCode )
        {
          // When reading, the HMAC covers the ciphertext, so it is updated before the bytes are
          // decrypted in place.
          m_hmacSha1.TransformBlock( buffer, offset, byteCount, buffer, offset );
        }

        m_rijndael.Encrypt( buffer, offset, byteCount );
      }

      return byteCount;
    }

    // Always throws not supported exceptions.
    // Required because this Stream inherits from System.IO.Stream.
    public override long Seek( long offset, SeekOrigin origin )
    {
      throw new NotSupportedException( "Cannot seek in an AesEncryptionStream." );
    }

    // Always throws not supported exceptions.
    // Required because this Stream inherits from System.IO.Stream.
    public override void SetLength( long value )
    {
      throw new NotSupportedException( "Cannot set the length of an AesEncryptionStream." );
    }

    public override void Write( byte[] buffer, int offset, int count )
    {
      if( ( m_computeAuthenticationCode ) && ( m_footerStream != null ) )
        throw new NotSupportedException( "Cannot write in this stream. It is open for reading." );

      if( buffer == null )
        throw new ArgumentNullException( "buffer" );

      if( offset < 0 )
        ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The offset cannot be less than zero." );

      if( count < 0 )
        ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count cannot be less than zero." );

      if( count > buffer.Length - offset )
        ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count exceeds the buffer's remaining length after offset." );

      if( count > 0 )
      {
        // The header is written only once data arrives; a stream closed without any data writes no
        // salt or verifier.
        if( m_header != null )
        {
          m_header.Close();
          byte[] headerContent = m_header.ToArray();
          m_innerStream.Write( headerContent, 0, headerContent.Length );
          m_header = null;
        }

        // Encryption happens in place and changes the caller's buffer.
        m_rijndael.Encrypt( buffer, offset, count );


        if( m_computeAuthenticationCode )
        {
          // When writing, the HMAC is taken over the encrypted bytes, matching the order used by
          // Read.
          m_hmacSha1.TransformBlock( buffer, offset, count, buffer, offset );
        }
      }
      // Runs even when count is zero; the zero-length write goes to the inner stream as is.
      m_innerStream.Write( buffer, offset, count );

    }

    public bool VerifyAuthenticationValue()
    {
      Exception exception;

      return VerifyAuthenticationValue( false, out exception );
    }

    public bool VerifyAuthenticationValue( bool throwException )
    {
      Exception exception;

      return VerifyAuthenticationValue( throwException, out exception );
    }

    public bool VerifyAuthenticationValue( out Exception exception )
    {
      return VerifyAuthenticationValue( false, out exception );
    }

    /// <summary>
    /// Call only once all data has been read; finishing the HMAC prevents any further
    /// TransformBlock calls.
    /// </summary>
    protected bool VerifyAuthenticationValue( bool throwException, out Exception exception )
    {
      byte[] savedAuthenticationCode = new byte[ m_footerStream.ReservedFooter ];
      m_footerStream.GetFooter( savedAuthenticationCode, 0 );

      m_hmacSha1.TransformFinalBlock( new byte[] { }, 0, 0 );
      byte[] authenticationCode = m_hmacSha1.Hash;

      if( authenticationCode.Length < savedAuthenticationCode.Length )
        throw new EncryptionException( "Unexpected HMACSHA1 authentication value length." );

      bool validAuthentication = true;

      exception = null;
      // Compares only the footer length, which is the first 10 bytes of the 20-byte SHA-1 hash.
      for( int checkIndex = 0; checkIndex < savedAuthenticationCode.Length; checkIndex++ )
      {
        if( authenticationCode[ checkIndex ] != savedAuthenticationCode[ checkIndex ] )
        {
          exception = new EncryptionException( "The calculated authentication value does not match the reported value." );

          if( throwException )
            throw exception;

          validAuthentication = false;
          break;
        }
      }

      return validAuthentication;
    }

    #endregion

    #region IDisposable Members

    ~AesEncryptionStream()
    {
      this.Dispose( false );
    }

    protected override void Dispose( bool disposing )
    {
      if( !m_disposed )
      {
        // Delay any exception until the stream is disposed and in a coherent state.
        Exception pendingException = null;

        if( disposing )
        {
          // When writing, the code is written only if the header was flushed, so an empty stream
          // gets no authentication code.
          if( m_computeAuthenticationCode )
          {
            if( m_footerStream == null )
            {
              if( m_header == null )
              {
                m_hmacSha1.TransformFinalBlock( new byte[] { }, 0, 0 );

                byte[] authenticationCode = m_hmacSha1.Hash;

                if( authenticationCode.Length < AuthenticationCodeLength )
                  throw new EncryptionException( "Unexpected HMACSHA1 authentication value length." );

                m_innerStream.Write( authenticationCode, 0, AuthenticationCodeLength );
              }
            }
            else
            {
              if( m_autoVerifyAuthenticationValue == true )
                this.VerifyAuthenticationValue( out pendingException );
            }

            m_hmacSha1.Clear();
          }

          // The inner stream is always closed here, whatever the Transient setting.
          m_innerStream.Close();
          m_rijndael.Dispose();
        }

        // let the GC collect it if its not already disposed.
        m_innerStream = null;
        m_rijndael = null;
        m_hmacSha1 = null;

        // The flag is set before rethrowing, so a second Dispose does nothing and does not throw
        // again.
        m_disposed = true;
        if( pendingException != null )
          throw pendingException;
      }
    }

    #endregion

    #region Utility Methods

    private void CheckIfDisposed()
    {
      if( m_disposed )
        throw new ObjectDisposedException( "ChecksumStream", "Cannot access a stream once it has been closed." );
    }

    #endregion

    #endregion
  }
}
