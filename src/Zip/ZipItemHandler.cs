/*
 * Stands for one entry of a zip archive and keeps that entry's metadata in a shared ItemHeader.
 * When an entry is read, OnPreparingReadStream wraps the raw stream in decryption (ZCrypt or AES),
 * then decompression, then a CRC32 check. When an entry is written, OpenWrite or
 * OpenRepackWriteStream first fills the header through OpenWriteUpdateItemHeader.
 * OnPreparingWriteStream then puts compression over optional encryption, and OnWritingToStream
 * adds each written block to the CRC32 and the uncompressed size. Metadata setters call
 * RequiresUpdate, while the Known* overrides kept in PropertiesInternal call RequiresRepack. The
 * Effective* getters fall back to the ZipHandler defaults. WriteCentralHeader writes the central
 * record and updates the EndHeader totals.
 */
using System;
using System.IO;

using Xceed.Compression;
using Xceed.FileSystem;
using Xceed.Utils.Streams;
using Xceed.Utils.Paths;
using Xceed.Utils.Storage;

namespace Xceed.Zip
{
  internal sealed class ZipItemHandler : StorageItemHandler
  {
    private ZipHandler m_zipHandler;
    private ItemHeader m_header;
    /// <summary>
    /// Set only by the name-based constructor, where a one-character name marks the root; the
    /// header-based constructor leaves it false.
    /// </summary>
    private bool m_isRootFolder;
    /// <summary>
    /// Read by IsPersistent for folders. A folder created by name with a trailing separator takes
    /// the handler's default persistence, and any metadata change on a folder sets it back to true.
    /// </summary>
    private bool m_folderPersistent = true;
    private string m_copyTemplate = string.Empty;
    /// <summary>
    /// While true, writing with Compatible encryption stamps the modified and accessed times with
    /// the current time; closing a write stream sets it back to true.
    /// </summary>
    private bool m_touchFile = true;
    /// <summary>
    /// Holds the item's own compression method, level and passwords; a missing entry means the
    /// ZipHandler default applies.
    /// </summary>
    protected Properties<PropertyNames> PropertiesInternal = new Properties<PropertyNames>();


    public ZipItemHandler( ZipHandler zipHandler, ItemHeader header ) 
      : base( zipHandler, header )
    {
      // Both arguments are checked before anything is stored, so a handler is never built without
      // a header.
      if( zipHandler == null )
        throw new ArgumentNullException( "zipHandler" );
      if( header == null )
        throw new ArgumentNullException( "header" );

      m_zipHandler = zipHandler;
      m_header = header;
    }

    /// <summary>
    /// A one-character name is treated as the root and passed on as existing; any other name starts
    /// as not existing.
    /// </summary>
    public ZipItemHandler( ZipHandler zipHandler, string fullName ) 
      : this( zipHandler, fullName, ( fullName.Length == 1) )
    {
    }

    public ZipItemHandler( ZipHandler zipHandler, string fullName, bool exists ) 
      : base( zipHandler, exists )
    {
      if( zipHandler == null )
        throw new ArgumentNullException( "zipHandler" );
      if( fullName == null )
        throw new ArgumentNullException( "fullName" );
      
      m_zipHandler = zipHandler;

      // The base handler's item and this class's header are the same new object, so changes made
      // here are seen by the base logic.
      m_item = m_header = new ItemHeader( fullName );
      m_isRootFolder = fullName.Length == 1;

      // Only names ending with the directory separator consult the handler's folder persistence;
      // NotPersisted makes the folder non-persistent.
      if( fullName.EndsWith( Xceed.Utils.Paths.Path.DirectorySeparatorString ) )
      {
        m_folderPersistent = ( zipHandler.DefaultFolderPersistence != FolderPersistence.NotPersisted );
      }
    }

    public override bool IsRootFolder
    {
      get { return m_isRootFolder; }
    }

    protected override bool FullNameTooLong( string path, string name )
    {
      // Doesn't matter in a Zip archive.
      return false;
    }

    /// <summary>
    /// The layers are stacked from the raw data outward: decryption, then decompression, then the
    /// CRC check. For example, a Compatible-encrypted Deflated entry is read through
    /// ChecksumStream(CompressedStream(ZCryptStream(raw))).
    /// </summary>
    protected override Stream OnPreparingReadStream( FileSystemEventsSession session, System.IO.FileShare share, Stream innerStream, object context )
    {
      // A password given to OpenRead travels as the context; without one, the item's or the
      // archive's applies. It is read before the base call, so it reflects the item's state before
      // any stream is prepared.
      string decrypPassword = context as string;

      if( String.IsNullOrEmpty( decrypPassword ) )
        decrypPassword = this.EffectiveDecryptionPassword;

      innerStream = base.OnPreparingReadStream( session, share, innerStream, context );

      try
      {
        // Starts true and is cleared for AES entries, and for Stored entries when the handler
        // skips checksums on stored files.
        bool checksumRequired = true;

        if( this.Encrypted)
        {
          // An encrypted entry with an empty password, from the context or the defaults, fails
          // before any decryption stream is built.
          if( decrypPassword.Length == 0 )
            throw new InvalidDecryptionPasswordException( "The decryption password is empty.", m_zipHandler.LastZipFile);

          switch( m_header.EncryptionMethod )
          {
            case Zip.EncryptionMethod.Compatible:
              {
                //if the header contains an descriptor header,
                //then we must use the saved info from the original file
                //because the local header's info is invalid when
                //creating a zip archive in an output stream
                long checkValue = (m_header.HasDescriptorHeader == true)? m_header.OriginalEncryptionKey : ((long)m_header.Crc32) >> 16;
                               
                // When there is no descriptor header, the check value is the CRC shifted right by
                // 16 bits; for example, a CRC of 0x12345678 gives 0x1234.
                try
                {
                  // A failure in the ZCrypt layer, such as a wrong password, surfaces as
                  // ZCryptException and is rethrown with the archive file attached.
                  innerStream = new ZCryptStream( innerStream, decrypPassword, m_zipHandler.DefaultPasswordTextEncoding, checkValue, false );
                }
                catch( ZCryptException z )
                {
                  throw new InvalidDecryptionPasswordException( m_zipHandler.LastZipFile, z );
                }

                break;
              }
            case Zip.EncryptionMethod.WinZipAes:
              {
                // The license for AES must be present before the key deriver is obtained or any
                // stream is built.
                Licenser.VerifyLicense( FeatureID.WinZipAes );

                var drm = this.ZipHandler.DisposableResourceManager;
                // The key deriver is obtained from the handler's disposable resource manager under
                // a fixed key rather than being constructed here.
                var rfc2898Deriver = drm.ObtainResource< Rfc2898DeriveBytesManager >(  ZipHandler.DisposableResourceKeys.DecryptionRfc2898Deriver );

                try
                {
                  innerStream = new AesEncryptionStream( innerStream, ZipHandler.AesAlgorithmManager, rfc2898Deriver, decrypPassword, m_zipHandler.DefaultPasswordTextEncoding, m_header.EncryptionStrength, false );
                  // Cleared only after the AES stream was built without error, so a failed
                  // construction never reaches the checksum decision.
                  checksumRequired = false; 
                }
                catch( EncryptionException ex )
                {
                  throw new InvalidDecryptionPasswordException( m_zipHandler.LastZipFile, ex );
                }

                break;
              }
            default:
              // Any encryption method other than Compatible and WinZipAes is rejected with the
              // archive file attached.
              throw new FileSystemNotSupportedException( "Unsupported encryption method '" + m_header.EncryptionMethod.ToString() + "'.", m_zipHandler.LastZipFile );
          }
        }

        try
        {
          // Read from the header through the CompressionMethod property, which casts the header's
          // zip method number.
          CompressionMethod method = CompressionMethod;

          // We don't need to record the UncompressedSize, because CompressedStream
          // will use the base stream Length, and since we can't seek the encryption
          // stream, the compression stream will read until end.

          if( method != CompressionMethod.LZMA )
          {
            // some Zip applications (like WinZip) produce archive that are invalid according to the Zip spec
            // the files are compressed using more recent versions of the compression methods (a !!!!SEVERE security risk!!!! according to pkware), but the archive version is < 20
            // reader of such archive will use the range of the <= "safe" version (2.0 for example) of the compression method to uncompress the files
            // then, when encountering an archive generated by the same application (version >= 20), the reader will presume that the files are compressed using the same method,
            // and since it's also valid for the more "recent" versions of the method, there is no reported errors
            // bad thing is, this behavior can be easily reproduced with other archiving tools (like Xceed) if they're configured to use the more recent methods
            // in that case, we offer to use a more recent "virtual" (unsafe) version (only for extraction !!!)... see the end of Xceed.Compression.CompressionMethod
            if( m_header.UseUnsafeCompressionMethodVersions )
              method += 1000;

            // Skipping the checksum here leaves the stored bytes unchecked; every other method
            // still gets a CRC32 check unless the entry is AES.
            if( ( method == CompressionMethod.Stored ) && m_zipHandler.SkipChecksumOnStoredFiles )
              checksumRequired = false;

            // The level is passed along with the method; an unrecognized method value throws
            // ArgumentException, which is reported below.
            innerStream = new CompressedStream( innerStream, method, CompressionLevel );
          }
          else
          {
            // By default the header sizes are passed to the LZMA decompressor; they are replaced
            // by -1 only for AES-encrypted entries that use the end-of-stream marker.
            long bugged_compressed_size = CompressedSize;
            long bugged_uncompressed_size = UncompressedSize;

            //setting those sizes to -1 means that we want to use the LZMA marker end
            // here, we explicitly know that the data has an EndOfStreamMarker because it originates from a Zip file, so we do not need to check for the presence of one
            if( m_header.UsesLZMAEndOfStreamMarker && ( Encrypted == true ) && ( m_header.EncryptionMethod == Zip.EncryptionMethod.WinZipAes ) )
            {
              // compressed_size and uncompressed_size stored in the header can't used for decompression 
              // because for WinZip-like archives they do not include the size of the 5 bytes header (LZMA properties) that WinZip add to the archive (we need to substract 9 to get the right size), which could
              // lead to exceptions or truncated output (for ex: size of properties is 5 rather than 9 => compressed_size is - 5)

              //never use the values of header if WinZipAes is used with LZMA
              bugged_compressed_size = -1;
              bugged_uncompressed_size = -1;
            }

            // The decompressor is built for the Zip LZMA header layout and then wrapped in a
            // CompressedStream like the other methods.
            Decompressor decompressor = DecompressorFactory.CreateLzmaDecompressor( bugged_compressed_size, bugged_uncompressed_size, Xceed.Compression.LZMA.LZMAHeaderType.Zip );

            innerStream = new CompressedStream( innerStream, decompressor );
          }
        }
        catch( ArgumentException argEx )
        {
          // An ArgumentException from either compression branch is reported as an unknown
          // compression method, with the archive file and the cause attached.
          throw new InvalidZipStructureException( "The file is compressed with an unknown compression method.", m_zipHandler.LastZipFile, argEx );
        }

        // No need to use the Crc32 checksum for AES encrypted files.
        if( checksumRequired )
          return new ChecksumStream( innerStream, ChecksumType.CRC32, ( int ) Crc32 );
        
        // The caller receives the outermost layer and so reads decompressed, decrypted data.
        return innerStream;
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Layers stack the opposite way from reading: data written to the returned stream is
    /// compressed, then encrypted if a password applies, then passed to the base stream.
    /// </summary>
    protected override Stream OnPreparingWriteStream( FileSystemEventsSession session, Stream stream, bool openStorageOnly )
    {
      stream = base.OnPreparingWriteStream( session, stream, openStorageOnly );

      // When only the storage stream is wanted, no compression, encryption or license checks are
      // applied.
      if( openStorageOnly )
      {
        return stream;
      }

      // Deflate64, BZip2/BWT and PPMd each require their license before any stream layer is
      // created.
      if( m_header.CompressionMethod == ZipCompressionMethod.Deflated64 )
      {
        Licenser.VerifyLicense( FeatureID.Deflate64 );
      }
      else if( ( m_header.CompressionMethod == ZipCompressionMethod.BWT )
      || ( m_header.CompressionMethod == ZipCompressionMethod.BZip2 ) )
      {
        Licenser.VerifyLicense( FeatureID.BZip2_BWT );
      }
      else if( m_header.CompressionMethod == ZipCompressionMethod.PPMd )
      {
        Licenser.VerifyLicense( FeatureID.PPMd );
      }

      // These two are kept apart so the catch below closes the outermost layer that was actually
      // created.
      CompressedStream toReturn = null;
      Stream toUse = stream;

      try
      {
        string encryptPassword = this.EffectiveEncryptionPassword;

        // An empty effective password leaves the entry unencrypted, whatever EncryptionMethod the
        // header holds.
        if( encryptPassword.Length > 0 )
        {
          switch( m_header.EncryptionMethod )
          {
            case Zip.EncryptionMethod.Compatible:
              {
                // The times are stamped before the ZCrypt stream is built, and the accessed time
                // is set to exactly the new modified time.
                if (this.TouchFile)
                {
                  m_header.LastModifiedDateTime = DateTime.Now;
                  m_header.LastAccessedDateTime = m_header.LastModifiedDateTime;
                }

                // Passes the header's EncryptionKey in the position where the read path passes its
                // check value.
                toUse = new ZCryptStream( stream, encryptPassword, m_zipHandler.DefaultPasswordTextEncoding, m_header.EncryptionKey, true );
                break;
              }
            case Zip.EncryptionMethod.WinZipAes:
              {
                Licenser.VerifyLicense( FeatureID.WinZipAes );

                var drm = this.ZipHandler.DisposableResourceManager;
                var rfc2898Deriver = drm.ObtainResource< Rfc2898DeriveBytesManager >(  ZipHandler.DisposableResourceKeys.DecryptionRfc2898Deriver );

                // note that the encryption strength is taken directly from header object
                toUse = new AesEncryptionStream( stream, ZipHandler.AesAlgorithmManager, rfc2898Deriver, encryptPassword, m_zipHandler.DefaultPasswordTextEncoding, m_header.EncryptionStrength, true );
                // The AES strength comes from the header, which OpenWriteUpdateItemHeader filled
                // from the caller's or the handler's value.
                break;
              }
            default:
              throw new FileSystemNotSupportedException( "Unsupported encryption method '" + m_header.EncryptionMethod.ToString() + "'.", m_zipHandler.LastZipFile );
          }
        }

        if( m_header.CompressionMethod == ZipCompressionMethod.LZMA )
        {
          // if using LZMA, we also need to force the UsesLZMAEndOfStreamMarker flag of the item
          m_header.UsesLZMAEndOfStreamMarker = true;
          // LZMA entries always get the end-of-stream marker flag, and the compressor is built
          // from the level and the Zip LZMA header layout.
          toReturn = new CompressedStream( toUse, CompressorFactory.CreateLzmaCompressor( m_header.CompressionLevel, Xceed.Compression.LZMA.LZMAHeaderType.Zip ) );
        }
        else
        {
          Xceed.Compression.CompressionMethod compressionMethod = CompressionMethod;

          // The same 1000 offset is used on the read path, so an entry written with this flag is
          // decoded the same way when read back with it.
          if( m_header.UseUnsafeCompressionMethodVersions )
            compressionMethod += 1000;

          toReturn = new CompressedStream
          (
            toUse,
            compressionMethod,
            m_header.CompressionLevel
          );
        }
        
      }
      catch( Exception ex )
      {
        //something went wrong; we must dispose the opened streams
        if( toReturn != null )
        {
          // If the compression layer was created, it is the one closed; otherwise the base stream
          // is closed directly.
          toReturn.Close();
        }
        else if( stream != null )
        {
          stream.Close();
        }

        // Only compression engine errors are wrapped in ZipIOException; every other exception is
        // rethrown unchanged after cleanup.
        if( ex is CompressionException )
          throw new ZipIOException( "An exception occurred in the compression engine.", m_zipHandler.LastZipFile, ex );

        throw;
      }

      // Remove all non-well known Header extensions.
      for( int i = m_header.ExtraHeaders.Count - 1; i >= 0 ; i-- )
      {
        // The loop runs from the end so that RemoveAt never moves an index that has not yet been
        // visited. For example, with three headers where index 1 is removed, index 0 is still
        // checked.
        ExtraHeader header = m_header.ExtraHeaders[ i ];

        // Unknown extra headers are kept, and so are known types whose signature appears in
        // AvailableExtraHeaders; every other extra header is dropped.
        if( ( !( header is UnknownExtraHeader ) ) && ( ZipHandler.AvailableExtraHeaders.Find( header.Signature ) == null ) )
          m_header.ExtraHeaders.RemoveAt( i );
      }

      // Extra headers are pruned only after all stream layers were created; a failure above leaves
      // them unchanged.
      return toReturn;
    }

    public ZipHandler ZipHandler
    {
      get { return m_zipHandler; }
    }

    public override bool IsFolder
    {
      get 
      {

        return m_header.IsFolder; 
      }
    }

    public FileAttributes FileAttributes
    {
      get { return m_header.FileAttributes; }
      set
      {
        // Validation runs before the comparison, so an invalid value throws even when it equals
        // the current one.
        this.ValidateFileAttributes( value );

        if( m_header.FileAttributes != value )
        {
          m_header.FileAttributes = value;

          // Any metadata change on a folder makes it persistent, so IsPersistent keeps it in the
          // archive.
          if( this.IsFolder )
            this.FolderPersistent = true;

          // An update is requested only when the value actually changed.
          RequiresUpdate();
        }
      }
    }

    public DateTime CreationDateTime
    {
      get { return m_header.CreationDateTime; }
      set
      {
        if( m_header.CreationDateTime != value )
        {
          m_header.CreationDateTime = value;

          if( this.IsFolder )
            this.FolderPersistent = true;

          RequiresUpdate();
        }
      }
    }

    public DateTime LastModifiedDateTime
    {
      get { return m_header.LastModifiedDateTime; }
      set
      {
        // A blocked change is ignored silently rather than throwing.
        if( this.CannotSetLastModifiedDateTime() || ( m_header.LastModifiedDateTime == value ) )
          return;

        // The core method does not call RequiresUpdate, so this setter calls it after the change.
        this.SetLastModifiedDateTimeCore( value );
        RequiresUpdate();
      }
    }

    /// <summary>
    /// The Directory flag must match the item's current kind. For example, giving a folder plain
    /// Normal attributes throws.
    /// </summary>
    public void ValidateFileAttributes( FileAttributes attributes )
    {
      // It is not possible to change a file to a folder
      if( ( ( attributes & FileAttributes.Directory ) == 0 ) && this.IsFolder )
        throw new ArgumentException( "A folder can't be turned into a file." );

      // It is not possible to change a folder to a file.
      if( ( ( attributes & FileAttributes.Directory ) != 0 ) && !this.IsFolder )
        throw new ArgumentException( "A file can't be turned into a folder." );
    }

    /// <summary>
    /// True only for a non-folder that is encrypted with Compatible encryption and has a descriptor
    /// header; every other item allows the change.
    /// </summary>
    public bool CannotSetLastModifiedDateTime()
    {
      // It is not possible to change the LastModifiedDateTime for compatible encrypted item.
      return ( ( !this.IsFolder )
        && ( this.Encrypted ) 
        && ( this.EncryptionMethod == Zip.EncryptionMethod.Compatible ) 
        && ( m_header.HasDescriptorHeader ) );
    }

    /// <summary>
    /// Checks neither CannotSetLastModifiedDateTime nor calls RequiresUpdate, so callers must do
    /// both themselves, as the LastModifiedDateTime setter does.
    /// </summary>
    public void SetLastModifiedDateTimeCore( DateTime value )
    {
      if( m_header.LastModifiedDateTime != value )
      {
        m_header.LastModifiedDateTime = value;

        if( this.IsFolder )
          this.FolderPersistent = true;
      }
    }

    public void GetMetadata( ref DateTime? creationDateTime, ref DateTime? lastWriteDateTime, ref DateTime? lastAccessDateTime, ref FileAttributes? attributes, ref string comment )
    {
      // Every value is filled from the header, even when HasCreationDateTime or
      // HasLastAccessDateTime is false.
      creationDateTime = new DateTime?( m_header.CreationDateTime );
      lastWriteDateTime = new DateTime?( m_header.LastModifiedDateTime );
      lastAccessDateTime = new DateTime?( m_header.LastAccessedDateTime );

      attributes = new FileAttributes?( m_header.FileAttributes );
      
      comment = m_header.FileComment;
    }

    public void SetMetadata( DateTime? creationDateTime, DateTime? lastWriteDateTime, DateTime? lastAccessDateTime, FileAttributes? attributes, string comment )
    {
      bool requireUpdate = false;

      // The Has flag is overwritten with whether a value was given, so passing null clears it. A
      // flag change alone does not set requireUpdate.
      if ((m_header.HasCreationDateTime = creationDateTime.HasValue) == true)
      {
        DateTime currentTime = m_header.CreationDateTime;
        if (!currentTime.Equals(creationDateTime.Value))
        {
          m_header.CreationDateTime = creationDateTime.Value;
          requireUpdate = true;
        }
      }

      if( lastWriteDateTime.HasValue )
      {
        DateTime currentTime = m_header.LastModifiedDateTime;
        // A different time is ignored silently when CannotSetLastModifiedDateTime is true, and no
        // Has flag is touched for the modified time.
        if( ( !currentTime.Equals( lastWriteDateTime.Value ) ) && ( this.CannotSetLastModifiedDateTime() == false ) )
        {
          m_header.LastModifiedDateTime = lastWriteDateTime.Value;
          requireUpdate = true;
        }
      }

      if ((m_header.HasLastAccessDateTime = lastAccessDateTime.HasValue) == true)
      {
        if( !m_header.LastAccessedDateTime.Equals( lastAccessDateTime.Value ) )
        {
          m_header.LastAccessedDateTime = lastAccessDateTime.Value;
          requireUpdate = true;
        }
      }

      // A null comment leaves the existing comment unchanged, while an empty string replaces it.
      if( ( comment != null ) && ( !m_header.FileComment.Equals( comment ) ) )
      {
        m_header.FileComment = comment;
        requireUpdate = true;
      }

      // Validation runs only when the attributes differ from the current ones.
      if( ( attributes != null ) && ( m_header.FileAttributes != attributes.Value ) )
      {
        this.ValidateFileAttributes( attributes.Value );
        m_header.FileAttributes = attributes.Value;

        requireUpdate = true;
      }

      //got a new value
      if( requireUpdate == true )
      {
        // One combined RequiresUpdate covers all the fields that changed, and folders become
        // persistent as in the single setters.
        if( this.IsFolder )
          this.FolderPersistent = true;

        RequiresUpdate();
      }
    }

    public bool TouchFile
    {
      get { return m_touchFile; }
      set { m_touchFile = value; }
    }

    public DateTime LastAccessDateTime
    {
      get { return m_header.LastAccessedDateTime; }
      set
      {
        if( m_header.LastAccessedDateTime != value )
        {
          m_header.LastAccessedDateTime = value;

          if( this.IsFolder )
            this.FolderPersistent = true;

          RequiresUpdate();
        }
      }
    }

    public CompressionLevel CompressionLevel
    {
      get { return m_header.CompressionLevel; }
      set
      {
        // Unlike the other header setters, this one requests neither an update nor a repack.
        m_header.CompressionLevel = value;
      }
    }

    public CompressionLevel? KnownCompressionLevel
    {
      get{ return this.PropertiesInternal.GetNullable< CompressionLevel >( PropertyNames.CompressionLevel ); }
      set
      { 
        // A null value removes the override, so EffectiveCompressionLevel falls back to the
        // handler default.
        this.PropertiesInternal.SetNullable< CompressionLevel >( PropertyNames.CompressionLevel, value );
        // Changing the level affects the encoded data, so the entry is marked for repack rather
        // than only for a header update.
        this.RequiresRepack();
      }
    }

    public Xceed.Compression.CompressionLevel EffectiveCompressionLevel
    {
      get
      {
        Xceed.Compression.CompressionLevel? knownCompressionLevel = this.KnownCompressionLevel;

        // With no item override, the handler's current default is returned, so a later change to
        // the default takes effect.
        if( knownCompressionLevel.HasValue == false )
          return m_zipHandler.DefaultCompressionLevel;

        return knownCompressionLevel.Value;
      }
    }

    public CompressionMethod CompressionMethod
    {
      get 
      { 
        return ( CompressionMethod ) m_header.CompressionMethod; 
      }
      set 
      {
        // The license check runs before the header changes, so a refused method leaves the entry
        // untouched.
        if( value == CompressionMethod.Deflated64 )
        {
          Licenser.VerifyLicense( FeatureID.Deflate64 );
        }
        else
        if( ( value == CompressionMethod.BZip2 )
        || ( value == CompressionMethod.BWT ) )
        {
          Licenser.VerifyLicense( FeatureID.BZip2_BWT );
        }
        else if( value == CompressionMethod.PPMd)
        {
          Licenser.VerifyLicense( FeatureID.PPMd );
        }

        // The zip method number and the compression method share numeric values, which is why the
        // cast goes through ushort.
        m_header.CompressionMethod = ( ZipCompressionMethod )( ushort ) value; 
      }
    }

    public CompressionMethod? KnownCompressionMethod
    {
      get{ return this.PropertiesInternal.GetNullable< CompressionMethod >( PropertyNames.CompressionMethod ); }
      set
      { 
        // Like the level, a null value clears the override and the change marks the entry for
        // repack.
        this.PropertiesInternal.SetNullable< CompressionMethod >( PropertyNames.CompressionMethod, value );
        this.RequiresRepack();
      }
    }
   
    public CompressionMethod EffectiveCompressionMethod
    {
      get
      {
        CompressionMethod? knownCompressionMethod = this.KnownCompressionMethod;

        if( knownCompressionMethod.HasValue == false )
          return m_zipHandler.DefaultCompressionMethod;
        
        return knownCompressionMethod.Value;
      }
    }
   
    public uint Crc32
    {
      get { return m_header.Crc32; }
      set { m_header.Crc32 = value; }
    }

    public long CompressedSize
    {
      get { return m_header.CompressedSize; }
      set { m_header.CompressedSize = value; }
    }

    public long UncompressedSize
    {
      get { return m_header.UncompressedSize; }
      set { m_header.UncompressedSize = value; }
    }

    public ulong CompressedSizeUnsigned
    {
      get { return m_header.CompressedSizeUnsigned; }
      set { m_header.CompressedSizeUnsigned = value; }
    }

    public ulong UncompressedSizeUnsigned
    {
      get { return m_header.UncompressedSizeUnsigned; }
      set { m_header.UncompressedSizeUnsigned = value; }
    }

    public string FileComment
    {
      get { return m_header.FileComment; }
      set
      {
        if( m_header.FileComment != value )
        {
          m_header.FileComment = value;

          if( this.IsFolder )
            this.FolderPersistent = true;

          RequiresUpdate();
        }
      }
    }

    public bool Encrypted
    {
      get { return m_header.Encrypted; }
    }

    public EncryptionMethod EncryptionMethod
    {
      get { return m_header.EncryptionMethod; }
    }

    public int EncryptionStrength
    {
      get { return m_header.EncryptionStrength; }
    }

    public string EncryptionPassword
    {
      get { return this.KnownEncryptionPassword; }
      set 
      { 
        // The getter returns only the item's override, which is null when the handler default
        // applies; EffectiveEncryptionPassword resolves the default.
        this.KnownEncryptionPassword = value;
        this.RequiresRepack();
      }
    }

    public string KnownEncryptionPassword
    {
      get{ return this.PropertiesInternal.Get< string >( PropertyNames.EncryptionPassword ); }
      // A password equal to the handler default, or null, removes the override, so it never stores
      // a copy of the default.
      set{ this.PropertiesInternal.Set< string >( PropertyNames.EncryptionPassword, value, m_zipHandler.DefaultEncryptionPassword ); }
    }

    public string EffectiveEncryptionPassword
    {
      get 
      {
        string knownEncryptionPassword = this.KnownEncryptionPassword;
        // A stored override always wins; it can never equal the default at the moment it was set.
        if( knownEncryptionPassword != null )
          return knownEncryptionPassword;

        return this.m_zipHandler.DefaultEncryptionPassword;
      }
    }

    public string KnownDecryptionPassword
    {
      get{ return this.PropertiesInternal.Get< string >( PropertyNames.DecryptionPassword ); }
      // Follows the same rule as KnownEncryptionPassword, but against the handler's default
      // decryption password.
      set{ this.PropertiesInternal.Set< string >( PropertyNames.DecryptionPassword, value, m_zipHandler.DefaultDecryptionPassword ); }
    }

    public string EffectiveDecryptionPassword
    {
      get 
      {
        string knownDecryptionPassword = this.KnownDecryptionPassword;
        if( knownDecryptionPassword != null )
          return knownDecryptionPassword;

        return this.m_zipHandler.DefaultDecryptionPassword; 
      }
    }

    public bool FolderPersistent
    {
      get { return m_folderPersistent; }
      set
      {
        if( m_folderPersistent != value )
        {
          m_folderPersistent = value;
          // Changing persistence counts as an update, because it decides whether the folder is
          // kept.
          RequiresUpdate();
        }
      }
    }

    public uint DiskNumber
    {
      get { return m_header.LocalHeaderDisk; }
    }

    public ExtraHeaderList ExtraHeaders
    {
      get { return m_header.ExtraHeaders; }
    }

    public bool LanguageEncoding
    {
      get { return m_header.LanguageEncoding; }
      set { m_header.LanguageEncoding = value; }
    }

    public bool UnicodeOnNonASCIIOnly
    {
      get { return m_header.UnicodeOnNonASCIIOnly; }
      set { m_header.UnicodeOnNonASCIIOnly = value; }
    }

    public bool HasLastAccessDateTime
    {
      get { return m_header.HasLastAccessDateTime; }
      set { m_header.HasLastAccessDateTime = value; }
    }

    public bool HasCreationDateTime
    {
      get { return m_header.HasCreationDateTime; }
      set { m_header.HasCreationDateTime = value; }
    }

    public Stream OpenRead( FileSystemEventsSession session, FileShare share, string decryptionPassword, bool useUnsafeCompressionMethodVersions )
    {
      try
      {
        // The unsafe-versions flag is written to the header before opening, because
        // OnPreparingReadStream reads it there.
        m_header.UseUnsafeCompressionMethodVersions = useUnsafeCompressionMethodVersions;

        // The password is passed on as the context that OnPreparingReadStream reads.
        return OpenRead( session, share, decryptionPassword );
      }
      catch( CompressionException compEx )
      {
        throw new ZipIOException( "An exception occurred in the compression engine.", m_zipHandler.LastZipFile, compEx );
      }
      catch( IOException ioEx )
      {
        // An IOException is wrapped without a message or archive file, unlike the compression
        // error above.
        throw new ZipIOException( null, ioEx );
      }
    }

    public Stream OpenWrite( FileSystemEventsSession session, FileShare share, bool create, AbstractFile sourceFileHint, bool openStorageStreamOnly, Stream outputStream, Xceed.Compression.CompressionMethod compressionMethod, Xceed.Compression.CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength, TextEncoding textEncoding, UnicodeUsagePolicy unicodeUsagePolicy, bool useUnsafeCompressionMethodVersions )
    {
       if( this.IsFolder )
        throw new FileSystemInternalException( "An unexpected attempt was made to open a folder for writing.", m_zipHandler.LastZipFile );

      // The header is filled before the base opens the stream, so anything that reads the header
      // during opening sees the new method, level and password.
      this.OpenWriteUpdateItemHeader( session, share, create, sourceFileHint, openStorageStreamOnly, outputStream, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength, textEncoding, unicodeUsagePolicy, useUnsafeCompressionMethodVersions );

      Stream toReturn = base.OpenWrite( session, create, openStorageStreamOnly, outputStream );

      // We must reset the uncompressed size here, because it is recalculated while the data is written.
      if( !openStorageStreamOnly )
      {
        m_header.UncompressedSize = 0;
      }

      return toReturn;
    }

    protected void OpenWriteUpdateItemHeader( FileSystemEventsSession session, FileShare share, bool create, AbstractFile sourceFileHint, bool openStorageStreamOnly, Stream outputStream, Xceed.Compression.CompressionMethod compressionMethod, Xceed.Compression.CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength, TextEncoding textEncoding, UnicodeUsagePolicy unicodeUsagePolicy, bool useUnsafeCompressionMethodVersions )
    {
      if( !openStorageStreamOnly )
      {
        // The method and level may be adjusted by reference here; the adjusted values are what get
        // stored in the header below.
        CompressedStream.WillUseCompression( ref compressionMethod, ref compressionLevel );

        // we do not know the other values, since we're writing a new archive, we must have an extended local header
        m_header.HasDescriptorHeader = true;
        // Sizes and CRC start at zero, because OnWritingToStream adds to them as data is written.
        m_header.UncompressedSizeUnsigned = 0;
        m_header.CompressedSizeUnsigned = 0;
        m_header.Crc32 = 0;
        m_header.HasZip64ExtraHeader = false;
      }

      if( sourceFileHint != null && !openStorageStreamOnly )
      {
        try
        {
          // The source size is only a hint: a negative size is ignored, and any exception while
          // reading it is swallowed.
          long fileSize = sourceFileHint.Size;
          if( fileSize >= 0 )
            m_header.UncompressedSize = fileSize;
        }
        catch
        {
        }
      }

      if( !openStorageStreamOnly )
      {
        // Goes through KnownEncryptionPassword, so a password equal to the handler default is not
        // stored as an override.
        this.KnownEncryptionPassword = encryptionPassword;
        m_header.CompressionMethod = (Xceed.Zip.ZipCompressionMethod)((ushort)compressionMethod);
        m_header.CompressionLevel = compressionLevel;
        // Any non-empty password marks the entry encrypted, and an empty one clears the flag.
        m_header.Encrypted = ( encryptionPassword.Length == 0 ) ? false : true;
        m_header.EncryptionMethod = encryptionMethod;
        m_header.EncryptionStrength = encryptionStrength;
        // The Unicode flags are derived from the enums, so any other encoding or policy value sets
        // them to false.
        m_header.LanguageEncoding = ( textEncoding == TextEncoding.Unicode ) ? true : false;
        m_header.UnicodeOnNonASCIIOnly = ( unicodeUsagePolicy == UnicodeUsagePolicy.NonASCIIOnly ) ? true : false;
        m_header.UseLocalMachineOEMCodePageForFilenames = m_zipHandler.UseLocalMachineOEMCodePageForFilenames;
        m_header.UnknownCharacterFallbackConversion = m_zipHandler.UnknownCharacterFallbackConversion;
        m_header.UseUnsafeCompressionMethodVersions = useUnsafeCompressionMethodVersions;
      }
    }

    /// <summary>
    /// A repack rewrites the entry with the handler defaults, except for the method, level and
    /// password, which use the item's values if set.
    /// </summary>
    public override Stream OpenRepackWriteStream( FileSystemEventsSession session, Stream outputStream )
    {
      // The header update gets FileShare.None, create set to false, no source hint and
      // openStorageStreamOnly set to false. It therefore always resets the sizes and CRC and
      // rewrites every encoding field.
      Xceed.Compression.CompressionMethod compressionMethod = this.EffectiveCompressionMethod;
      Xceed.Compression.CompressionLevel compressionLevel = this.EffectiveCompressionLevel;
      string encryptionPassword = this.EffectiveEncryptionPassword;
      EncryptionMethod encryptionMethod = m_zipHandler.DefaultEncryptionMethod;
      int encryptionStrength = m_zipHandler.DefaultEncryptionStrength;
      TextEncoding textEncoding = m_zipHandler.DefaultTextEncoding;
      UnicodeUsagePolicy unicodeUsagePolicy = m_zipHandler.DefaultUnicodeUsagePolicy;
      bool useUnsafeCompressionMethodVersions = m_zipHandler.UseUnsafeCompressionMethodVersions;

      this.OpenWriteUpdateItemHeader( session, FileShare.None, false, null, false, outputStream, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength, textEncoding, unicodeUsagePolicy, useUnsafeCompressionMethodVersions );

      return base.OpenRepackWriteStream( session, outputStream );
    }

    public override Stream PrepareRepackWriteStream( FileSystemEventsSession session, Stream outputStream, Stream repackStream )
    {
      // We must reset the uncompressed size here, because it is recalculated while the data is written.
      m_header.UncompressedSize = 0;

      // Resetting before the base call lets the repacked data be counted from zero, as in
      // OpenWrite.
      return base.PrepareRepackWriteStream( session, outputStream, repackStream );
    }
    
    /// <summary>
    /// Each call appends one central record and updates the EndHeader totals, so it is called once
    /// per entry, in order, with the same EndHeader.
    /// </summary>
    public void WriteCentralHeader( Xceed.Utils.Storage.ISpannedStorage storage, Stream stream, EndHeader endHeader )
    {
      if( stream == null )
        throw new ArgumentNullException( "stream" );

      if( endHeader == null )
        throw new ArgumentNullException( "endHeader" );

      // This disk number is captured before the record is written, which may move it to a new disk.
      uint currentDiskNumber = storage.CurrentDiskNumber;

      int headerWrittenLength;
      // Returns the position where the record begins and reports the number of bytes written
      // through the out parameter.
      long headerStreamPosition = m_header.WriteCentralHeader( stream, out headerWrittenLength );

      // The first record fixes the central directory offset and disk; the disk number is read
      // after the write.
      if( ( endHeader.CentralHeadersTotal == 0 ) )
      {
        endHeader.CentralDirectoryOffset = headerStreamPosition;
        endHeader.CentralDiskNumber = storage.CurrentDiskNumber;
      }

      // A record moved to a new disk starts that disk's count.
      if( ( storage.CurrentDiskNumber != currentDiskNumber ) )
        endHeader.CentralHeadersCurrentDisk = 0;

      // Sizes add up per record. For example, records of 60 and 70 bytes give a directory size of
      // 130 with CentralHeadersTotal at 2.
      endHeader.CentralDirectorySize += ( ulong )headerWrittenLength;
      endHeader.CentralHeadersCurrentDisk++;
      endHeader.CentralHeadersTotal++;
    }

    protected override void OnCreated( bool createdForImmediateWrite )
    {
      // MinValue is taken to mean never set, and then all three times get the same current time.
      if( this.LastModifiedDateTime == System.DateTime.MinValue )
      {
        DateTime now = DateTime.Now;

        m_header.LastModifiedDateTime = now;
        m_header.CreationDateTime = now;
        m_header.LastAccessedDateTime = now;
      }

      // Items written immediately get these header fields from OpenWriteUpdateItemHeader instead;
      // here they come from the handler defaults, with no descriptor header.
      if( createdForImmediateWrite == false )
      {
        m_header.HasDescriptorHeader = false;

        m_header.LanguageEncoding = m_zipHandler.DefaultTextEncoding == TextEncoding.Unicode;
        m_header.UnicodeOnNonASCIIOnly = m_zipHandler.DefaultUnicodeUsagePolicy == UnicodeUsagePolicy.NonASCIIOnly;
        m_header.UseLocalMachineOEMCodePageForFilenames = m_zipHandler.UseLocalMachineOEMCodePageForFilenames;
        m_header.UnknownCharacterFallbackConversion = m_zipHandler.UnknownCharacterFallbackConversion;
      }
      
      base.OnCreated( createdForImmediateWrite );
    }

    protected override void OnDeleted()
    {
      base.OnDeleted();
    }


    protected override bool IsPersistent()
    {
      // A folder is kept only if it exists and FolderPersistent is true; files follow the base
      // rule.
      if( this.IsFolder )
        return ( this.Exists && FolderPersistent );

      return base.IsPersistent();
    }

    private void OnReadingFromStreamEvent( object sender, DataNotifyStreamArgs args )
    {
    }

    protected override void OnWritingToStream( NotifyStream stream, DataNotifyStreamArgs args )
    {
      OnWritingToStream( stream, args, false );
    }

    private void OnWritingToStream( NotifyStream stream, DataNotifyStreamArgs args, bool cannotIgnore )
    {
      NotifyStreamWriteContext context = ( NotifyStreamWriteContext )args.UserData;

      // Adds to the header through a local reference; the values were zeroed when the write was
      // opened.
      ItemHeader header = m_header;

      // We don't know the CRC32 encrypted with AES, don't calculate it.
      if( ( !header.Encrypted ) || ( header.EncryptionMethod != EncryptionMethod.WinZipAes ) )
        header.Crc32 = ChecksumStream.CalculateCrc32( args.Buffer, args.Offset, args.Count, header.Crc32 );

      // The CRC is seeded with the previous value, so successive blocks chain. For example, writes
      // of 100 and 50 bytes leave UncompressedSize at 150.
      header.UncompressedSize += args.Count;
    }

    protected override void OnClosingWriteStream( NotifyStream stream, StorageItemHandler.NotifyStreamWriteContext notifyStreamWriteContext )
    {
      // Re-enables time stamping, so the next Compatible-encrypted write stamps the times again.
      this.TouchFile = true;
    }
  }
}
