using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using Xceed.Compression;
using Xceed.FileSystem;
using Xceed.Utils.Exceptions;
using Xceed.Utils.Storage;
using Xceed.Zip.Sfx;

namespace Xceed.Zip
{
  /// <summary>
  /// Owns one zip file for every ZipArchive, ZippedFolder and ZippedFile that points at it: a
  /// registry hands out one handler per file. It keeps the archive's defaults, makes the zip
  /// storage and the item handlers, and rebuilds the zip file when the last reference goes.
  /// </summary>
  internal class ZipHandler : StorageHandler, IZipHeaderManager
  {
    internal enum DisposableResourceKeys
    {
      DecryptionRfc2898Deriver
    }

    private ZipHandler( AbstractFile zipFile )
      : base( zipFile )
    {
    }

    #region Registry

    /// <summary>
    /// Returns the handler of the zip file, made on first use, and reads the archive unless it is
    /// in use. Each call is paired with RemoveZipHandler.
    /// </summary>
    public static ZipHandler GetZipHandler( FileSystemEventsSession session, AbstractFile zipFile )
    {
      if( zipFile == null )
        throw new ArgumentNullException( "zipFile" );

      string key = zipFile.GetType().FullName + "|" + zipFile.HostedFullName;
      ZipHandler handler;

      lock( mg_handlers )
      {
        if( !mg_handlers.TryGetValue( key, out handler ) )
        {
          handler = new ZipHandler( zipFile );
          handler.m_registryKey = key;
          mg_handlers.Add( key, handler );
        }

        handler.m_users++;
      }

      try
      {
        handler.Refresh( session );
      }
      catch
      {
        ZipHandler.RemoveZipHandler( handler );
        throw;
      }

      return handler;
    }

    public static ZipHandler GetZipHandler( ZipHandler handler )
    {
      if( handler == null )
        throw new ArgumentNullException( "handler" );

      lock( mg_handlers )
      {
        handler.m_users++;

        if( !mg_handlers.ContainsKey( handler.m_registryKey ) )
          mg_handlers.Add( handler.m_registryKey, handler );
      }

      return handler;
    }

    public static void RemoveZipHandler( ZipHandler handler )
    {
      bool dispose = false;

      lock( mg_handlers )
      {
        if( ( handler.m_users > 0 ) && ( --handler.m_users == 0 ) )
        {
          ZipHandler registered;

          if( mg_handlers.TryGetValue( handler.m_registryKey, out registered ) && ( registered == handler ) )
            mg_handlers.Remove( handler.m_registryKey );

          dispose = true;
        }
      }

      if( dispose )
        handler.m_disposableResourceManager.Dispose();
    }

    /// <summary>
    /// Forgets every handler: archives opened afterwards read their zip file anew.
    /// </summary>
    public static void ClearZipHandlers()
    {
      lock( mg_handlers )
      {
        mg_handlers.Clear();
      }
    }

    #endregion

    #region Static Members

    public static char[] InvalidChars
    {
      get { return mg_invalidChars; }
    }

    public static IAesAlgorithmManager AesAlgorithmManager
    {
      get { return mg_aesAlgorithmManager; }
      set { mg_aesAlgorithmManager = value; }
    }

    /// <summary>
    /// The extra fields that new entries get.
    /// </summary>
    public static ExtraHeaderList DefaultExtraHeaders
    {
      get { return mg_defaultExtraHeaders; }
    }

    /// <summary>
    /// The extra fields that entries keep when they are written.
    /// </summary>
    public static ExtraHeaderList AvailableExtraHeaders
    {
      get { return mg_availableExtraHeaders; }
    }

    public static int NumRetries
    {
      get { return mg_numRetries; }
      set { mg_numRetries = Math.Max( 0, value ); }
    }

    public static int RetryDelay
    {
      get { return mg_retryDelay; }
      set { mg_retryDelay = Math.Max( 0, value ); }
    }

    /// <summary>
    /// Returns null when the exception can be rethrown as it is (a file-system exception, which
    /// gets the item, or a public one); otherwise the exception to throw in its place.
    /// </summary>
    public static Exception PrepareException( Exception exception, FileSystemItem item, AbstractFile zipFile )
    {
      FileSystemException fileSystemException = exception as FileSystemException;

      if( fileSystemException != null )
      {
        if( fileSystemException.Item == null )
          fileSystemException.Item = item;

        return null;
      }

      if( exception is IOException )
        return new ZipIOException( zipFile, exception );

      if( ExceptionFilter.IsPublicException( exception ) )
        return null;

      return new FileSystemInternalException( item, exception );
    }

    #endregion

    #region Public Properties

    public AbstractFile LastZipFile
    {
      get { return this.MainFile; }
    }

    /// <summary>
    /// The buffers that the rebuild writes entry headers with.
    /// </summary>
    public ZipHeaderBinaryWriterCache ZipHeaderBinaryWriterCache
    {
      get { return m_zipHeaderBinaryWriterCache; }
    }

    public TransientDataCache TransientDataCache
    {
      get { return m_transientDataCache; }
    }

    public DisposableResourceManager DisposableResourceManager
    {
      get { return m_disposableResourceManager; }
    }

    /// <summary>
    /// Setting the comment rewrites the zip file once no update is pending.
    /// </summary>
    public string ZipComment
    {
      get
      {
        this.AddReference();

        try
        {
          return this.ZipStorage.Comment;
        }
        finally
        {
          this.ReleaseReference();
        }
      }
      set
      {
        this.AddReference();

        try
        {
          this.ZipStorage.Comment = value;
          this.RequiresUpdate();
        }
        finally
        {
          this.ReleaseReference();
        }
      }
    }

    public CompressionMethod DefaultCompressionMethod
    {
      get { return m_defaultCompressionMethod; }
      set { m_defaultCompressionMethod = value; }
    }

    public CompressionLevel DefaultCompressionLevel
    {
      get { return m_defaultCompressionLevel; }
      set { m_defaultCompressionLevel = value; }
    }

    public string DefaultEncryptionPassword
    {
      get { return m_defaultEncryptionPassword; }
      set { m_defaultEncryptionPassword = ( value == null ) ? string.Empty : value; }
    }

    public string DefaultDecryptionPassword
    {
      get { return m_defaultDecryptionPassword; }
      set { m_defaultDecryptionPassword = ( value == null ) ? string.Empty : value; }
    }

    public Encoding DefaultPasswordTextEncoding
    {
      get { return m_defaultPasswordTextEncoding; }
      set { m_defaultPasswordTextEncoding = value; }
    }

    public EncryptionMethod DefaultEncryptionMethod
    {
      get { return m_defaultEncryptionMethod; }
      set { m_defaultEncryptionMethod = value; }
    }

    /// <summary>
    /// The AES key size in bits: 128, 192 or 256.
    /// </summary>
    public int DefaultEncryptionStrength
    {
      get { return m_defaultEncryptionStrength; }
      set { m_defaultEncryptionStrength = value; }
    }

    public TextEncoding DefaultTextEncoding
    {
      get { return m_defaultTextEncoding; }
      set { m_defaultTextEncoding = value; }
    }

    public UnicodeUsagePolicy DefaultUnicodeUsagePolicy
    {
      get { return m_defaultUnicodeUsagePolicy; }
      set { m_defaultUnicodeUsagePolicy = value; }
    }

    public FolderPersistence DefaultFolderPersistence
    {
      get { return m_defaultFolderPersistence; }
      set { m_defaultFolderPersistence = value; }
    }

    public bool UseLocalMachineOEMCodePageForFilenames
    {
      get { return m_useLocalMachineOEMCodePageForFilenames; }
      set { m_useLocalMachineOEMCodePageForFilenames = value; }
    }

    public byte UnknownCharacterFallbackConversion
    {
      get { return m_unknownCharacterFallbackConversion; }
      set { m_unknownCharacterFallbackConversion = value; }
    }

    public bool UseUnsafeCompressionMethodVersions
    {
      get { return m_useUnsafeCompressionMethodVersions; }
      set { m_useUnsafeCompressionMethodVersions = value; }
    }

    public bool SkipChecksumOnStoredFiles
    {
      get { return m_skipChecksumOnStoredFiles; }
      set { m_skipChecksumOnStoredFiles = value; }
    }

    public ZipMultiThreadManager MultiThreadManager
    {
      get { return m_multiThreadManager; }
      set { m_multiThreadManager = value; }
    }

    /// <summary>
    /// Setting the prefix rewrites the zip file, with the stub first, once no update is pending.
    /// </summary>
    public SfxPrefix SfxPrefix
    {
      get { return m_sfxPrefix; }
      set
      {
        this.AddReference();

        try
        {
          m_sfxPrefix = value;
          this.RequiresUpdate();
        }
        finally
        {
          this.ReleaseReference();
        }
      }
    }

    public SplitNameFormat SplitNameFormat
    {
      get { return m_splitNameFormat; }
      set { m_splitNameFormat = value; }
    }

    public override uint LastDiskNumber
    {
      get { return this.MainStorage.LastDiskNumber; }
    }

    public override bool CanSplit
    {
      get { return true; }
    }

    public override ulong SplitSize
    {
      get { return m_splitSize; }
      set { m_splitSize = value; }
    }

    public override bool AllowSpanning
    {
      get { return m_allowSpanning; }
      set { m_allowSpanning = value; }
    }

    public override bool IsSplittingOrSpanning
    {
      get { return m_isSplittingOrSpanning; }
      set { m_isSplittingOrSpanning = value; }
    }

    public override bool IsSplitOrSpanned
    {
      get { return m_isSplitOrSpanned; }
      set { m_isSplitOrSpanned = value; }
    }

    #endregion

    #region Public Methods

    public ZipItemHandlerToken GetItemToken( string fullName )
    {
      return new ZipItemHandlerToken( ( ZipItemHandler )this.GetItem( fullName, false ) );
    }

    /// <summary>
    /// Item handlers are made on demand from worker threads too (multi-threaded copies), so the
    /// index is changed under the handler's lock.
    /// </summary>
    public override StorageItemHandler GetItem( string fullName, bool exists )
    {
      using( this.AcquireLockToken() )
      {
        return base.GetItem( fullName, exists );
      }
    }

    /// <summary>
    /// A copy into the archive compresses its files on the archive's multi-thread manager; the
    /// batch that the copy runs in waits for them when it ends.
    /// </summary>
    public void OnSessionCreatedDestination( FileSystemEventsSession session, FileSystemItem sourceItem, FileSystemItem destinationItem, CompressionMethod compressionMethod )
    {
      ZipMultiThreadManager multiThreadManager = m_multiThreadManager;

      if( multiThreadManager == null )
        return;

      session.MultiThreadManager = multiThreadManager;
      multiThreadManager.BeginUpdate();

      if( m_pendingThreadUpdates.Value == null )
        m_pendingThreadUpdates.Value = new List<KeyValuePair<int, ZipMultiThreadManager>>();

      m_pendingThreadUpdates.Value.Add( new KeyValuePair<int, ZipMultiThreadManager>( m_threadUpdateDepth.Value, multiThreadManager ) );
    }

    public override void BeginUpdate( FileSystemEventsSession session )
    {
      base.BeginUpdate( session );
      m_threadUpdateDepth.Value++;
    }

    /// <summary>
    /// The copies that this thread queued are processed and waited for when the batch that the
    /// copy opened ends, so their data is in before the last reference rebuilds the zip file. A
    /// batch nested in the copy, such as the creation of a copied folder, leaves them queued.
    /// </summary>
    public override void EndUpdate( FileSystemEventsSession session )
    {
      List<ZipMultiThreadManager> multiThreadManagers = new List<ZipMultiThreadManager>();
      List<KeyValuePair<int, ZipMultiThreadManager>> pendingThreadUpdates = m_pendingThreadUpdates.Value;
      int depth = --m_threadUpdateDepth.Value;

      for( int i = ( pendingThreadUpdates == null ) ? -1 : pendingThreadUpdates.Count - 1; i >= 0; i-- )
      {
        if( pendingThreadUpdates[ i ].Key >= depth )
        {
          multiThreadManagers.Add( pendingThreadUpdates[ i ].Value );
          pendingThreadUpdates.RemoveAt( i );
        }
      }

      try
      {
        foreach( ZipMultiThreadManager multiThreadManager in multiThreadManagers )
          multiThreadManager.EndUpdate();
      }
      finally
      {
        base.EndUpdate( session );
      }
    }

    public override Stream CreateNewStorageStream( FileSystemEventsSession session, ISpannedStorage storage, Stream innerStream, bool writing )
    {
      return new StorageStream( session, storage, innerStream, writing );
    }

    #endregion

    #region Protected Methods

    protected override Storage CreateStorage( AbstractFile file )
    {
      return new ZipStorage( this, file );
    }

    protected override StorageItemHandler CreateItemHandler( StorageItem item )
    {
      return new ZipItemHandler( this, ( ItemHeader )item );
    }

    /// <summary>
    /// A new item gets the default extra fields.
    /// </summary>
    protected override StorageItemHandler CreateItemHandler( string fullName, bool exists )
    {
      ZipItemHandler itemHandler = new ZipItemHandler( this, fullName, exists );

      if( !exists )
      {
        foreach( ExtraHeader extraHeader in mg_defaultExtraHeaders )
          itemHandler.ExtraHeaders.Add( ExtraHeader.Create( extraHeader.Signature ) );
      }

      return itemHandler;
    }

    protected override StorageItemHandler CreateRootItemHandler()
    {
      return new ZipItemHandler( this, Xceed.Utils.Paths.Path.DirectorySeparatorString );
    }

    #endregion

    #region Private Members

    private ZipStorage ZipStorage
    {
      get { return ( ZipStorage )this.MainStorage; }
    }

    private static ExtraHeaderList CreateExtraHeaderList( params ExtraHeader[] extraHeaders )
    {
      ExtraHeaderList list = new ExtraHeaderList();

      foreach( ExtraHeader extraHeader in extraHeaders )
        list.Add( extraHeader );

      return list;
    }

    private static Dictionary<string, ZipHandler> mg_handlers = new Dictionary<string, ZipHandler>();
    private static char[] mg_invalidChars = new char[] { '\0', '"', '*', ':', '<', '>', '?', '|' };
    private static IAesAlgorithmManager mg_aesAlgorithmManager;
    private static ExtraHeaderList mg_defaultExtraHeaders = CreateExtraHeaderList( new FileTimesExtraHeader(), new ExtendedTimeStampExtraHeader() );
    private static ExtraHeaderList mg_availableExtraHeaders = CreateExtraHeaderList( new UnicodeExtraHeader(), new FileTimesExtraHeader(), new ExtendedTimeStampExtraHeader(), new UTF8FilenameExtraHeader(), new UTF8CommentExtraHeader() );
    private static int mg_numRetries = 2;
    private static int mg_retryDelay = 100;

    private string m_registryKey;
    private int m_users;
    private DisposableResourceManager m_disposableResourceManager = new DisposableResourceManager();
    private ZipHeaderBinaryWriterCache m_zipHeaderBinaryWriterCache = new ZipHeaderBinaryWriterCache();
    private TransientDataCache m_transientDataCache = new TransientDataCache();
    /// <summary>
    /// Per thread: the managers of the copies into this archive, each with the batch depth at
    /// which its copy started, and the depth of the batches this thread has open.
    /// </summary>
    private ThreadLocal<List<KeyValuePair<int, ZipMultiThreadManager>>> m_pendingThreadUpdates = new ThreadLocal<List<KeyValuePair<int, ZipMultiThreadManager>>>();
    private ThreadLocal<int> m_threadUpdateDepth = new ThreadLocal<int>();

    private CompressionMethod m_defaultCompressionMethod = CompressionMethod.Deflated;
    private CompressionLevel m_defaultCompressionLevel = CompressionLevel.Normal;
    private string m_defaultEncryptionPassword = string.Empty;
    private string m_defaultDecryptionPassword = string.Empty;
    private Encoding m_defaultPasswordTextEncoding;
    private EncryptionMethod m_defaultEncryptionMethod = EncryptionMethod.Compatible;
    private int m_defaultEncryptionStrength = 128;
    private TextEncoding m_defaultTextEncoding = TextEncoding.Standard;
    private UnicodeUsagePolicy m_defaultUnicodeUsagePolicy = UnicodeUsagePolicy.NonASCIIOnly;
    private FolderPersistence m_defaultFolderPersistence = FolderPersistence.Persisted;
    private bool m_useLocalMachineOEMCodePageForFilenames;
    private byte m_unknownCharacterFallbackConversion;
    private bool m_useUnsafeCompressionMethodVersions;
    private bool m_skipChecksumOnStoredFiles;
    private ZipMultiThreadManager m_multiThreadManager;
    private SfxPrefix m_sfxPrefix;
    private SplitNameFormat m_splitNameFormat;
    private ulong m_splitSize;
    private bool m_allowSpanning;
    private bool m_isSplittingOrSpanning;
    private bool m_isSplitOrSpanned;

    #endregion
  }
}
