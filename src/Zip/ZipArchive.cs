/*
 * Presents a zip file as a root folder (a ZippedFolder rooted at the directory separator) and
 * forwards nearly every setting to the handler in the inherited m_zipHandler field, so reading or
 * writing a property here reads or writes that handler's state. Most accessors run inside a try
 * block whose catch passes the exception to PrepareException; they throw the exception it returns,
 * or rethrow the original when it returns null. Static properties change ZipHandler,
 * StorageHandler or Log values that every archive shares. BeginUpdate and EndUpdate each build an
 * events session and hand it to the handler. ZipEvents adds zip-specific events to
 * FileSystemEvents, subscribes to them without locks and raises them through its On methods.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using Xceed.Compression;
using Xceed.FileSystem;
using Xceed.Utils.Storage;
using Xceed.Utils.Threading;
using Xceed.Zip.Sfx;

namespace Xceed.Zip
{
	/// <summary>
	/// All per-archive state lives in the inherited handler, and this class declares no fields of
	/// its own.
	/// </summary>
	public class ZipArchive : ZippedFolder, IBatchUpdateable
	{
		/// <summary>
		/// Passes FileSystemEvents.Empty with no user data, so the null check in the three-argument
		/// constructor never fires on this path.
		/// </summary>
		public ZipArchive( AbstractFile zipFile )
			: this( FileSystemEvents.Empty, null, zipFile )
		{
		}

		public ZipArchive( FileSystemEvents events, object userData, AbstractFile zipFile )
			: base( events, userData, zipFile, Xceed.Utils.Paths.Path.DirectorySeparatorString )
		{
			// The base constructor has already run with the given events by the time this check
			// throws ArgumentNullException for a null events.
			if( events == null )
				throw new ArgumentNullException( "events" );
		}

		#region Xceed-specific properties

		public override string Comment
		{
			get
			{
				try
				{
					return m_zipHandler.ZipComment;
				}
				catch ( Exception ex )
				{
				    // PrepareException builds its result from the exception, this archive and the
				    // handler's last zip file. A null result means no replacement, and the bare
				    // throw then rethrows the original exception with its stack trace intact.
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}

			set
			{
				// The limit applies to the string length in characters, not to the encoded byte
				// count. A 65536-character comment throws here, before the handler is touched.
				if( value.Length > UInt16.MaxValue )
					throw new System.ArgumentException( "The zip comment can not exceed 65535 characters." );

				try
				{
					m_zipHandler.ZipComment = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public virtual string DefaultDecryptionPassword
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultDecryptionPassword;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}

			set
			{
				try
				{
					m_zipHandler.DefaultDecryptionPassword = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public virtual string DefaultEncryptionPassword
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultEncryptionPassword;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}

			set
			{
				try
				{
					m_zipHandler.DefaultEncryptionPassword = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public System.Text.Encoding DefaultPasswordTextEncoding
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultPasswordTextEncoding;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}

			set
			{
				try
				{
					m_zipHandler.DefaultPasswordTextEncoding = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public virtual EncryptionMethod DefaultEncryptionMethod
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultEncryptionMethod;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}

			set
			{
				try
				{
					m_zipHandler.DefaultEncryptionMethod = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public virtual int DefaultEncryptionStrength
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultEncryptionStrength;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}

			set
			{
				try
				{
					m_zipHandler.DefaultEncryptionStrength = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public virtual CompressionMethod DefaultCompressionMethod
		{
			get
			{
				try
				{
					// The handler holds the method after any offset was removed, so a value set as
					// 1008 reads back as 8.
					return m_zipHandler.DefaultCompressionMethod;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}

			set
			{
				try
				{
					// A value of 1000 or more is a flag plus a method. For example, 1008 turns on
					// UseUnsafeCompressionMethodVersions and stores 8, while 8 is stored unchanged
					// and leaves the flag as it was. A negative value makes the checked cast to
					// uint throw OverflowException, which goes through PrepareException like any
					// other failure.
					if( checked( ( uint )( int )value ) >= 1000u )
					{
						// The flag is set before the handler receives the method, so it stays on
						// even if that assignment throws.
						this.UseUnsafeCompressionMethodVersions = true;
						value = ( CompressionMethod )( checked( ( int )value - 1000 ) );
					}

					m_zipHandler.DefaultCompressionMethod = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public virtual CompressionLevel DefaultCompressionLevel
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultCompressionLevel;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}

			set
			{
				try
				{
					m_zipHandler.DefaultCompressionLevel = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		/// <summary>
		/// This accessor and the next have no try block, so handler exceptions reach the caller
		/// without going through PrepareException.
		/// </summary>
		public virtual TextEncoding DefaultTextEncoding
		{
			get
			{
				return m_zipHandler.DefaultTextEncoding;
			}
			set
			{
				m_zipHandler.DefaultTextEncoding = value;
			}
		}

		public virtual UnicodeUsagePolicy DefaultUnicodeUsagePolicy
		{
			get
			{
				return m_zipHandler.DefaultUnicodeUsagePolicy;
			}
			set
			{
				m_zipHandler.DefaultUnicodeUsagePolicy = value;
			}
		}

		public AbstractFile ZipFile
		{
			get
			{
				try
				{
					// The same LastZipFile is what PrepareException reports against.
					return m_zipHandler.LastZipFile;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public SfxPrefix SfxPrefix
		{
			get
			{
				try
				{
					return m_zipHandler.SfxPrefix;
				}

				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
			set
			{
				try
				{
					m_zipHandler.SfxPrefix = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public long SplitSize
		{
			get
			{
				try
				{
					// The handler stores the size as UInt64. A value above Int64.MaxValue cannot
					// fit this long property, so it throws rather than turning negative in the
					// cast.
					UInt64 lSize = m_zipHandler.SplitSize;
					if( lSize > Int64.MaxValue )
					{
						throw new ArgumentOutOfRangeException( "The split size is larger than " + Int64.MaxValue.ToString( "X" ) + ". You cannot use this property to retrieve the value." );
					}

					return ( Int64 )lSize;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
			set
			{
				try
				{
					// Negative sizes are rejected before the cast, because casting -1 to UInt64
					// would give 18446744073709551615. Zero passes through unchanged.
					if( value < 0 )
					{
						throw new ArgumentOutOfRangeException( "SplitSize", value, "The split size cannot be less than zero." );
					}

					m_zipHandler.SplitSize = ( UInt64 )value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public SplitNameFormat SplitNameFormat
		{
			get
			{
				try
				{
					return m_zipHandler.SplitNameFormat;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
			set
			{
				try
				{
					m_zipHandler.SplitNameFormat = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public bool AllowSpanning
		{
			get
			{
				try
				{
					return m_zipHandler.AllowSpanning;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
			set
			{
				try
				{
					m_zipHandler.AllowSpanning = value;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		/// <summary>
		/// This is static: it reads and writes StorageHandler's default, which every archive
		/// shares, and not this instance's TempFolder.
		/// </summary>
		public static AbstractFolder DefaultTempFolder
		{
			get
			{
				return StorageHandler.DefaultTempFolder;
			}
			set
			{
				StorageHandler.DefaultTempFolder = value;
			}
		}

		public AbstractFolder TempFolder
		{
			get
			{
				try
				{
					return m_zipHandler.TempFolder;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
			set
			{
				try
				{
					m_zipHandler.TempFolder = value;
				}

				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public FolderPersistence DefaultFolderPersistence
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultFolderPersistence;
				}
				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
			set
			{
				try
				{
					m_zipHandler.DefaultFolderPersistence = value;
				}

				catch ( Exception ex )
				{
				    ex = this.PrepareException( ex );
				    if( ex != null )
				        throw ex;
				    throw;
				}
			}
		}

		public static ExtraHeaders DefaultExtraHeaders
		{
			get
			{
				// Starts from None and ORs in one flag for each recognised header in the shared
				// default list. For a list holding a Unicode and a FileTimes header, the result is
				// Unicode | FileTimes.
				ExtraHeaders headerFlags = ExtraHeaders.None;

				foreach( ExtraHeader currentHeader in ZipHandler.DefaultExtraHeaders )
				{
					switch( currentHeader.Signature )
					{
						// These are the extra header signatures. SetExtraHeaders looks up
						// the same values, so the two lists must be kept in step when a header
						// type is added. Headers with other signatures add no flag.
						case UnicodeExtraHeader.ExtraSignature:
							headerFlags = headerFlags | ExtraHeaders.Unicode;
							break;
						case FileTimesExtraHeader.ExtraSignature:
							headerFlags = headerFlags | ExtraHeaders.FileTimes;
							break;
						case ExtendedTimeStampExtraHeader.ExtraSignature:
							headerFlags = headerFlags | ExtraHeaders.ExtendedTimeStamp;
							break;
						case UTF8FilenameExtraHeader.ExtraSignature:
							headerFlags = headerFlags | ExtraHeaders.UTF8Filename;
							break;
						case UTF8CommentExtraHeader.ExtraSignature:
							headerFlags = headerFlags | ExtraHeaders.UTF8Comment;
							break;
						default:
							//Unknown ExtraHeader type
							break;
					}
				}

				return headerFlags;
			}
			set
			{
				// Masking keeps only the five known bits, so the masked value differs from the
				// input exactly when the input has an unknown bit. None passes, and setting it
				// removes all five header types from the default list.
				ExtraHeaders allFlags = ExtraHeaders.Unicode | ExtraHeaders.FileTimes | ExtraHeaders.ExtendedTimeStamp | ExtraHeaders.UTF8Filename | ExtraHeaders.UTF8Comment;
				if( ( value & allFlags ) != value )
				{
					throw new ArgumentException( "Unknown extra header flag.", "DefaultExtraHeaders" );
				}
				// Edits ZipHandler's static default list in place, so the change reaches every
				// archive that reads those defaults.
				ZipArchive.SetExtraHeaders( value, ZipHandler.DefaultExtraHeaders );
			}
		}

		public long PendingActionCount
		{
			get
			{
				// Returns the handler's ReferenceCount directly, with no try block.
				return m_zipHandler.ReferenceCount;
			}
		}

		/// <summary>
		/// Static and shared with every archive through ZipHandler.
		/// </summary>
		public static IAesAlgorithmManager AesAlgorithmManager
		{
			get
			{
				return ZipHandler.AesAlgorithmManager;
			}
			set
			{
				ZipHandler.AesAlgorithmManager = value;
			}
		}

		public bool UseLocalMachineOEMCodePageForFilenames
		{
			get
			{
				return m_zipHandler.UseLocalMachineOEMCodePageForFilenames;
			}
			set
			{
				m_zipHandler.UseLocalMachineOEMCodePageForFilenames = value;
			}
		}

		public byte UnknownCharacterFallbackConversion
		{
			get
			{
				return m_zipHandler.UnknownCharacterFallbackConversion;
			}
			set
			{
				m_zipHandler.UnknownCharacterFallbackConversion = value;
			}
		}

		public bool UseUnsafeCompressionMethodVersions
		{
			get
			{
				return m_zipHandler.UseUnsafeCompressionMethodVersions;
			}
			set
			{
				m_zipHandler.UseUnsafeCompressionMethodVersions = value;
			}
		}

		public ZipMultiThreadManager MultiThreadManager
		{
			get
			{
				return m_zipHandler.MultiThreadManager;
			}
			set
			{
				m_zipHandler.MultiThreadManager = value;
			}
		}

		/// <summary>
		/// Static retry settings stored on ZipHandler; no range check is done at this level.
		/// </summary>
		public static int NumAutoRetries
		{
			get
			{
				return ZipHandler.NumRetries;
			}
			set
			{
				ZipHandler.NumRetries = value;
			}
		}

		public static int AutoRetryDelay
		{
			get
			{
				return ZipHandler.RetryDelay;
			}
			set
			{
				ZipHandler.RetryDelay = value;
			}
		}

		public bool SkipChecksumOnStoredFiles
		{
			get
			{
				return m_zipHandler.SkipChecksumOnStoredFiles;
			}
			set
			{
				m_zipHandler.SkipChecksumOnStoredFiles = value;
			}
		}

		/// <summary>
		/// Replaces Log's shared writer, which affects all archives, not only this one.
		/// </summary>
		public static TextWriter TraceWriter
		{
			get
			{
				return Log.TraceWriter;
			}

			set
			{
				Log.TraceWriter = value;
			}
		}
		#endregion

		/// <summary>
		/// A static call with no tie to any one archive instance.
		/// </summary>
		public static void ClearCachedZipHandlers()
		{
			ZipHandler.ClearZipHandlers();
		}

		#region Private/Internal methods

		/// <summary>
		/// For each of the five known header types, finds the existing entry by signature, adds a
		/// fresh instance when the flag is set and none is present, and removes the found entry
		/// when the flag is clear. A header that is already present is kept rather than replaced,
		/// so its settings survive. Headers with other signatures are left alone. Example:
		/// FileTimes on a list holding only a Unicode header removes the Unicode header and appends
		/// a new FileTimes header.
		/// </summary>
		internal static void SetExtraHeaders( ExtraHeaders value, ExtraHeaderList extraHeaders )
		{
			ExtraHeader foundExtraHeader = extraHeaders.Find( UnicodeExtraHeader.ExtraSignature );
			if( ( value & ExtraHeaders.Unicode ) == ExtraHeaders.Unicode )
			{
				//it should be there
				if( foundExtraHeader == null )
				{
					extraHeaders.Add( new UnicodeExtraHeader() );
				}
			}
			else
			{
				//it should NOT be there
				if( foundExtraHeader != null )
				{
					extraHeaders.Remove( foundExtraHeader );
				}
			}

			// foundExtraHeader is reassigned by Find for each type, so each test sees this type's
			// entry and not the previous one's.
			foundExtraHeader = extraHeaders.Find( FileTimesExtraHeader.ExtraSignature );
			if( ( value & ExtraHeaders.FileTimes ) == ExtraHeaders.FileTimes )
			{
				//it should be there
				if( foundExtraHeader == null )
				{
					extraHeaders.Add( new FileTimesExtraHeader() );
				}
			}
			else
			{
				//it should NOT be there
				if( foundExtraHeader != null )
				{
					extraHeaders.Remove( foundExtraHeader );
				}
			}

			foundExtraHeader = extraHeaders.Find( ExtendedTimeStampExtraHeader.ExtraSignature );
			if( ( value & ExtraHeaders.ExtendedTimeStamp ) == ExtraHeaders.ExtendedTimeStamp )
			{
				//it should be there
				if( foundExtraHeader == null )
				{
					extraHeaders.Add( new ExtendedTimeStampExtraHeader() );
				}
			}
			else
			{
				//it should NOT be there
				if( foundExtraHeader != null )
				{
					extraHeaders.Remove( foundExtraHeader );
				}
			}

			foundExtraHeader = extraHeaders.Find( UTF8FilenameExtraHeader.ExtraSignature );
			if( ( value & ExtraHeaders.UTF8Filename ) == ExtraHeaders.UTF8Filename )
			{
				//it should be there
				if( foundExtraHeader == null )
				{
					extraHeaders.Add( new UTF8FilenameExtraHeader() );
				}
			}
			else
			{
				//it should NOT be there
				if( foundExtraHeader != null )
				{
					extraHeaders.Remove( foundExtraHeader );
				}
			}

			foundExtraHeader = extraHeaders.Find( UTF8CommentExtraHeader.ExtraSignature );
			if( ( value & ExtraHeaders.UTF8Comment ) == ExtraHeaders.UTF8Comment )
			{
				//it should be there
				if( foundExtraHeader == null )
				{
					extraHeaders.Add( new UTF8CommentExtraHeader() );
				}
			}
			else
			{
				//it should NOT be there
				if( foundExtraHeader != null )
				{
					extraHeaders.Remove( foundExtraHeader );
				}
			}
		}

		public void BeginUpdate()
		{
			// Equivalent to the two-argument overload with FileSystemEvents.Empty and no user
			// data.
			this.BeginUpdate( FileSystemEvents.Empty, null );
		}

		public void BeginUpdate( FileSystemEvents events, object userData )
		{
			if( events == null )
				throw new ArgumentNullException( "events" );

			try
			{
				// CreateSession is virtual, so a ZipEvents argument yields a ZipEventsSession. The
				// session carries this archive as both sender and current item.
				FileSystemEventsSession session = events.CreateSession( this, userData );
				session.CurrentItem = this;
				m_zipHandler.BeginUpdate( session );
			}

			catch ( Exception ex )
			{
			    ex = this.PrepareException( ex );
			    if( ex != null )
			        throw ex;
			    throw;
			}
		}

		public void EndUpdate()
		{
			this.EndUpdate( FileSystemEvents.Empty, null );
		}

		public void EndUpdate( FileSystemEvents events, object userData )
		{
			if( events == null )
				throw new ArgumentNullException( "events" );

			try
			{
				// Builds a separate session from the one BeginUpdate used, so the two calls may
				// receive different events and user data.
				FileSystemEventsSession session = events.CreateSession( this, userData );
				session.CurrentItem = this;
				m_zipHandler.EndUpdate( session );
			}
			catch ( Exception ex )
			{
			    ex = this.PrepareException( ex );
			    if( ex != null )
			        throw ex;
			    throw;
			}
		}

		/// <summary>
		/// Wraps an existing handler instead of a zip file; there is no events argument, so there
		/// is no null check.
		/// </summary>
		internal ZipArchive( ZipHandler handler )
			: base( handler, Xceed.Utils.Paths.Path.DirectorySeparatorString )
		{
		}

		private Exception PrepareException( Exception except )
		{
		    // Uses the static ZipHandler routine with this archive and the handler's last zip
		    // file. The callers throw a non-null result and rethrow the original exception on
		    // null.
		    return ZipHandler.PrepareException( except, this, m_zipHandler.LastZipFile );
		}

		#endregion
	}

	/// <summary>
	/// Each event has its own private delegate field. The Wants properties report whether anyone is
	/// subscribed, and the On methods validate the arguments and then invoke the subscribers
	/// present at that moment.
	/// </summary>
	public class ZipEvents : FileSystemEvents
	{
		/// <summary>
		/// Each field holds the combined delegate of all subscribers and is null when there are
		/// none.
		/// </summary>
		private ReadingZipItemProgressionEventHandler m_readingZipItemProgression;
		private BuildingZipItemProgressionEventHandler m_buildingZipItemProgression;
		private BuildingZipByteProgressionEventHandler m_buildingZipByteProgression;
		private CopyingZipByteProgressionEventHandler m_copyingZipByteProgression;
		private GatheringZipContentByteProgressionEventHandler m_gatheringZipContentByteProgression;
		private DiskRequiredEventHandler m_diskRequired;

		#region Events declarations

		public event ReadingZipItemProgressionEventHandler ReadingZipItemProgression
		{
			add
			{
				// A lock-free subscribe. It combines onto the snapshot h and stores the result
				// only if the field still holds h. CompareExchange returns the field's actual
				// value, so if another thread changed the field in between, the loop retries on
				// that newer value. With two threads adding at once, one swap fails and that
				// thread recombines onto the other's result, so neither handler is lost.
				ReadingZipItemProgressionEventHandler h;
				ReadingZipItemProgressionEventHandler instance = this.m_readingZipItemProgression;

				do
				{
					h = instance;
					instance = Interlocked.CompareExchange<ReadingZipItemProgressionEventHandler>( ref this.m_readingZipItemProgression, ( ReadingZipItemProgressionEventHandler )Delegate.Combine( h, value ), h );
				} while( instance != h );
			}
			remove
			{
				ReadingZipItemProgressionEventHandler h;
				ReadingZipItemProgressionEventHandler instance = this.m_readingZipItemProgression;

				do
				{
					h = instance;
					// Uses the same retry loop with Delegate.Remove. Removing a handler that is
					// not subscribed returns the delegate unchanged, and removing the last one
					// stores null, which makes WantsReadingZipItemProgression false.
					instance = Interlocked.CompareExchange<ReadingZipItemProgressionEventHandler>( ref this.m_readingZipItemProgression, ( ReadingZipItemProgressionEventHandler )Delegate.Remove( h, value ), h );
				} while( instance != h );
			}
		}

		public event BuildingZipItemProgressionEventHandler BuildingZipItemProgression
		{
			add
			{
				BuildingZipItemProgressionEventHandler h;
				BuildingZipItemProgressionEventHandler instance = this.m_buildingZipItemProgression;

				do
				{
					h = instance;
					// Follows the same compare-and-swap pattern as ReadingZipItemProgression, on
					// this event's own field.
					instance = Interlocked.CompareExchange<BuildingZipItemProgressionEventHandler>( ref this.m_buildingZipItemProgression, ( BuildingZipItemProgressionEventHandler )Delegate.Combine( h, value ), h );
				} while( instance != h );
			}
			remove
			{
				BuildingZipItemProgressionEventHandler h;
				BuildingZipItemProgressionEventHandler instance = this.m_buildingZipItemProgression;

				do
				{
					h = instance;
					instance = Interlocked.CompareExchange<BuildingZipItemProgressionEventHandler>( ref this.m_buildingZipItemProgression, ( BuildingZipItemProgressionEventHandler )Delegate.Remove( h, value ), h );
				} while( instance != h );
			}
		}

		public event BuildingZipByteProgressionEventHandler BuildingZipByteProgression
		{
			add
			{
				BuildingZipByteProgressionEventHandler h;
				BuildingZipByteProgressionEventHandler instance = this.m_buildingZipByteProgression;

				do
				{
					h = instance;
					instance = Interlocked.CompareExchange<BuildingZipByteProgressionEventHandler>( ref this.m_buildingZipByteProgression, ( BuildingZipByteProgressionEventHandler )Delegate.Combine( h, value ), h );
				} while( instance != h );
			}
			remove
			{
				BuildingZipByteProgressionEventHandler h;
				BuildingZipByteProgressionEventHandler instance = this.m_buildingZipByteProgression;

				do
				{
					h = instance;
					instance = Interlocked.CompareExchange<BuildingZipByteProgressionEventHandler>( ref this.m_buildingZipByteProgression, ( BuildingZipByteProgressionEventHandler )Delegate.Remove( h, value ), h );
				} while( instance != h );
			}
		}

		[Obsolete( "This event is no longer raised as the zip file is now created directly in its final destination. You can use the GatheringZipContentByteProgression event to retrieve progress information during the step preceding the creation of the zip file." )]
		[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
		public event CopyingZipByteProgressionEventHandler CopyingZipByteProgression
		{
			add
			{
				CopyingZipByteProgressionEventHandler h;
				CopyingZipByteProgressionEventHandler instance = this.m_copyingZipByteProgression;

				do
				{
					h = instance;
					// Subscribing to this obsolete event still works through the same loop; only
					// whether it is raised changes.
					instance = Interlocked.CompareExchange<CopyingZipByteProgressionEventHandler>( ref this.m_copyingZipByteProgression, ( CopyingZipByteProgressionEventHandler )Delegate.Combine( h, value ), h );
				} while( instance != h );
			}
			remove
			{
				CopyingZipByteProgressionEventHandler h;
				CopyingZipByteProgressionEventHandler instance = this.m_copyingZipByteProgression;

				do
				{
					h = instance;
					instance = Interlocked.CompareExchange<CopyingZipByteProgressionEventHandler>( ref this.m_copyingZipByteProgression, ( CopyingZipByteProgressionEventHandler )Delegate.Remove( h, value ), h );
				} while( instance != h );
			}
		}

		public event GatheringZipContentByteProgressionEventHandler GatheringZipContentByteProgression
		{
			add
			{
				GatheringZipContentByteProgressionEventHandler h;
				GatheringZipContentByteProgressionEventHandler instance = this.m_gatheringZipContentByteProgression;

				do
				{
					h = instance;
					// Follows the same compare-and-swap loop, on the field for the gathering step.
					instance = Interlocked.CompareExchange<GatheringZipContentByteProgressionEventHandler>( ref this.m_gatheringZipContentByteProgression, ( GatheringZipContentByteProgressionEventHandler )Delegate.Combine( h, value ), h );
				} while( instance != h );
			}
			remove
			{
				GatheringZipContentByteProgressionEventHandler h;
				GatheringZipContentByteProgressionEventHandler instance = this.m_gatheringZipContentByteProgression;

				do
				{
					h = instance;
					instance = Interlocked.CompareExchange<GatheringZipContentByteProgressionEventHandler>( ref this.m_gatheringZipContentByteProgression, ( GatheringZipContentByteProgressionEventHandler )Delegate.Remove( h, value ), h );
				} while( instance != h );
			}
		}

		public event DiskRequiredEventHandler DiskRequired
		{
			add
			{
				DiskRequiredEventHandler h;
				DiskRequiredEventHandler instance = this.m_diskRequired;

				do
				{
					h = instance;
					// Follows the same loop. A null field means WantsDiskRequired is false and
					// OnDiskRequired invokes nobody.
					instance = Interlocked.CompareExchange<DiskRequiredEventHandler>( ref this.m_diskRequired, ( DiskRequiredEventHandler )Delegate.Combine( h, value ), h );
				} while( instance != h );
			}
			remove
			{
				DiskRequiredEventHandler h;
				DiskRequiredEventHandler instance = this.m_diskRequired;

				do
				{
					h = instance;
					instance = Interlocked.CompareExchange<DiskRequiredEventHandler>( ref this.m_diskRequired, ( DiskRequiredEventHandler )Delegate.Remove( h, value ), h );
				} while( instance != h );
			}
		}

		#endregion

		#region FileSystemEvents Implementation

		public override FileSystemEventsSession CreateSession( object sender, object userData )
		{
			// Each call creates a new session tied to this events object, the sender and the user
			// data.
			return new ZipEventsSession( this, sender, userData );
		}

		#endregion

		#region Event launchers

		/// <summary>
		/// Lets raising code skip building event arguments when nobody listens. The field can
		/// change at any moment, so a true result does not guarantee that a later On call finds
		/// subscribers.
		/// </summary>
		protected internal virtual bool WantsReadingZipItemProgression
		{
			get
			{
				return ( this.m_readingZipItemProgression != null );
			}
		}

		protected internal virtual bool WantsBuildingZipItemProgression
		{
			get
			{
				return ( this.m_buildingZipItemProgression != null );
			}
		}

		protected internal virtual bool WantsBuildingZipByteProgression
		{
			get
			{
				return ( this.m_buildingZipByteProgression != null );
			}
		}

		protected internal virtual bool WantsCopyingZipByteProgression
		{
			get
			{
				return ( this.m_copyingZipByteProgression != null );
			}
		}

		protected internal virtual bool WantsGatheringZipContentByteProgression
		{
			get
			{
				return ( this.m_gatheringZipContentByteProgression != null );
			}
		}

		protected internal virtual bool WantsDiskRequired
		{
			get
			{
				return ( this.m_diskRequired != null );
			}
		}

		protected internal virtual void OnReadingZipItemProgression( object sender, ItemProgressionEventArgs e )
		{
			// ValidateParams runs before the subscriber check, so its checks apply even when
			// nobody is subscribed.
			this.ValidateParams( sender, e );
			// The field is copied to a local before the null test, so a concurrent remove cannot
			// make it null between the test and the call.
			ReadingZipItemProgressionEventHandler handler = this.m_readingZipItemProgression;
			if( handler != null )
			{
				handler( sender, e );
			}
		}

		protected internal virtual void OnBuildingZipItemProgression( object sender, ItemProgressionEventArgs e )
		{
			this.ValidateParams( sender, e );
			BuildingZipItemProgressionEventHandler handler = this.m_buildingZipItemProgression;
			if( handler != null )
			{
				handler( sender, e );
			}
		}

		protected internal virtual void OnBuildingZipByteProgression( object sender, ByteProgressionEventArgs e )
		{
			this.ValidateParams( sender, e );
			BuildingZipByteProgressionEventHandler handler = this.m_buildingZipByteProgression;
			if( handler != null )
			{
				handler( sender, e );
			}
		}

		[Obsolete( "This method should no longer be called as the zip file is now created directly in its final destination. You can override OnGatheringZipContentByteProgression to retrieve progress information during the step preceding the creation of the zip file." )]
		[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
		protected internal virtual void OnCopyingZipByteProgression( object sender, ByteProgressionEventArgs e )
		{
			// This method still validates and invokes any subscribers if it is called.
			this.ValidateParams( sender, e );
			CopyingZipByteProgressionEventHandler handler = this.m_copyingZipByteProgression;
			if( handler != null )
			{
				handler( sender, e );
			}
		}

		protected internal virtual void OnGatheringZipContentByteProgression( object sender, ByteProgressionEventArgs e )
		{
			this.ValidateParams( sender, e );
			GatheringZipContentByteProgressionEventHandler handler = this.m_gatheringZipContentByteProgression;
			if( handler != null )
			{
				handler( sender, e );
			}
		}

		protected internal virtual void OnDiskRequired( object sender, DiskRequiredEventArgs e )
		{
			this.ValidateParams( sender, e );
			// Uses the same local copy, so the DiskRequired subscribers invoked are those present
			// when the field was read.
			DiskRequiredEventHandler handler = this.m_diskRequired;
			if( handler != null )
			{
				handler( sender, e );
			}
		}

		#endregion
	}
}
