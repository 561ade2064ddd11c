using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Xceed.FileSystem.Threading;

namespace Xceed.FileSystem
{
  /// <summary>
  /// Represents an abstract file on a file system.
  /// </summary>
  /// <remarks>
  /// <para>This class is the abstract base class for all concrete files.</para>
  /// </remarks>
  /// <example>
  /// <para>The following example get the parent folder of a file:</para>
  /// <code language="CS">
  /// using System;
  /// using System.Net;
  /// using Xceed.FileSystem;
  /// 
  /// class UsingAnFtpServer
  /// {
  /// 	static void Main( string[] args )
  /// 	{
  /// 		FtpFileSystem ftp = FileSystemFactory.CreateFtpFileSystem( "ftp.example" );
  /// 		ftp.Login( new NetworkCredential( "myLogin", "myPassword" ) );
  /// 
  /// 		AbstractFile file = ftp.GetFile( "/ftp/data/myFile.txt" );
  /// 		Console.WriteLine( "File name : {0}.", file.FullName );
  /// 
  ///     AbstractFolder parentFolder = file.ParentFolder;
  /// 			Console.WriteLine( "Parent folder is : {0}", parentFolder.FullName);
  /// 		
  /// 		file.Close();
  /// 	}
  /// }
  /// </code>
  /// </example>
  /// <see cref="AbstractFolder"/>
  /// <see cref="FileSystemItem"/>
  /// <see cref="FileSystem"/>

  public abstract class AbstractFile : FileSystemItem
  {
    /// <summary>
    /// Indiciates the default value for the <see cref="FileShare"/> when opening a file.
    /// </summary>
    /// <remarks>
    /// The default value for parameter FileShare in methods OpenRead, OpenWrite, CreateWrite, CopyTo, and MoveTo
    /// is set to 'FileShare.Read'. This means that others processes or threads can read the item being opened in Read mode,
    /// but not write to it.
    /// </remarks>
    public const FileShare DefaultReadFileShare = FileShare.Read;

    /// <summary>
    /// Indiciates the default value for the <see cref="FileShare"/> when opening a file.
    /// </summary>
    /// <remarks>
    /// The default value for parameter FileShare in methods OpenRead, OpenWrite, CreateWrite, CopyTo, and MoveTo
    /// is set to 'FileShare.None'. This means that others processes or threads cannot read or write the item being opened
    /// in any mode.
    /// </remarks>
    public const FileShare DefaultWriteFileShare = FileShare.None;

    /// <summary>
    /// When overriden in a derived class, returns the size (in Bytes) of the file.
    /// </summary>
    /// <remarks>
    /// This property should return 'System.IO.FileSystemError.SizeNotApplicable' if not available.
    /// </remarks>
    protected abstract long DoSize { get; }

    /// <summary>
    /// When overriden in a derived class, opens the file in read mode.
    /// </summary>
    protected abstract Stream DoOpenRead( FileSystemEventsSession session, FileShare share, FileOptions fileOptions );

    /// <summary>
    /// When overriden in a derived class, opens the file in write mode.
    /// </summary>
    protected abstract Stream DoOpenWrite( FileSystemEventsSession session, bool overwrite, FileShare share, FileOptions fileOptions );

    /// <summary>
    /// Gets the size, in bytes, of the current file.
    /// </summary>
    /// <value>A Int64 containing the size in bytes of the current file.</value>
    /// <exception cref="System.IO.FileNotFoundException">The file does not exist.</exception>
    /// <exception cref="FileSystemUnAuthorizedAccessException">The current user does not have sufficient privileges to retrieve the item's size.</exception>
    /// <exception cref="FileSystemConnectionErrorException">A file system connectivity error occurs.</exception>
    /// <exception cref="FileSystemErrorException">A general file system error occurs.</exception>
    public long Size
    {
      get
      {
        try
        {
          return this.DoSize;
        }
        catch( Exception ex )
        {
          // PrepareException decides between a plain rethrow, which keeps the original exception
          // and stack, and throwing the replacement it put into ex. The same pattern appears in
          // every public entry point below.
          if( FileSystemItem.PrepareException( this, ref ex ) )
            throw;
          else
            throw ex;
        }
      }
    }

    #region DefaultStreamBufferSize static property

    /// <summary>
    /// This static value is shared by every file type and every thread. A change affects all later
    /// copies that do not override GetStreamBufferSize.
    /// </summary>
    private static int mg_defaultStreamBufferSize = 65536;

    /// <summary>
    /// Gets or sets the default size of the StreamBuffer.
    /// </summary>
    /// <exception cref="System.ArgumentException">Buffer size value cannot be &lt;= 0</exception>
    [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The following parameter is checked." )]
    public static int DefaultStreamBufferSize
    {
      get
      {
        return mg_defaultStreamBufferSize;
      }
      set
      {
        // Zero or negative sizes are rejected because the copy loop allocates a buffer of exactly
        // this size. A zero-length Read would also return 0 and end the copy at once.
        if( value <= 0 )
          throw new ArgumentException( "Buffer size value cannot be <= 0" );

        mg_defaultStreamBufferSize = value;
      }
    }

    #endregion

    #region OpenRead( ... ) methods

    /// <summary>
    /// Opens the file in read-only mode with the <see cref="FileShare"/> value of <see cref="FileShare.Read"/>.
    /// </summary>
    public Stream OpenRead()
    {
      return this.OpenRead( FileSystemEvents.Empty, null, FileShare.Read );
    }

    /// <summary>
    /// Opens the file in read-only mode with the specified <see cref="FileShare"/> on the local.
    /// </summary>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    public Stream OpenRead( FileShare share )
    {
      return this.OpenRead( FileSystemEvents.Empty, null, share );
    }

    /// <summary>
    /// Opens the file in read-only mode with the <see cref="FileShare"/> value of <see cref="FileShare.Read"/> and uses the 
    /// <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    public Stream OpenRead( FileSystemEvents events, object userData)
    {
      return this.OpenRead( events, userData, FileShare.Read );
    }

    /// <summary>
    /// Opens the file in read-only mode with the specified <see cref="FileShare"/> on the local file system and uses the 
    /// <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    public Stream OpenRead( FileSystemEvents events, object userData, FileShare share )
    {
      return this.OpenRead( events, userData, share, FileOptions.None );
    }

    /// <summary>
    /// Opens the file in read-only mode with the specified <see cref="FileShare"/> and <see cref="FileOptions"/> values and uses the 
    /// <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    /// <param name="fileOptions">One of the 'FileOptions' values that gives additional options specifying how the file is opened.</param>
    [SuppressMessage( "Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "This exception is raised in order to prevent a crash if it would be raised withing the context of the call back functions." )]
    [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The following parameters are checked." )]
    public Stream OpenRead( FileSystemEvents events, object userData, FileShare share, FileOptions fileOptions )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        // The session exists only to report events while the stream is opened. The returned stream
        // is owned by the caller.
        FileSystemEventsSession session = events.CreateSession( this, userData );
        session.CurrentItem = this;

        return this.DoOpenRead( session, share, fileOptions );
      }
      catch( Exception ex )
      {
        if( FileSystemItem.PrepareException( this, ref ex ) )
          throw;
        else
          throw ex;
      }
    }

    #endregion

    #region OpenWrite( ... ) methods

    /// <summary>
    /// Opens the file in write-only mode without the 'overwrite' behaviour.
    /// </summary>
    /// <remarks>
    /// The 'overwrite' behaviour depends upon the value of the <b>overwrite</b> parameter. If this 
    /// parameter value is <b>true</b>, the file's content will be erased.
    /// </remarks>
    /// <param name="overwrite">A Boolean value specifying if the file's content will be erased if the file already exists.</param>
    public Stream OpenWrite( bool overwrite )
    {
      return this.OpenWrite( FileSystemEvents.Empty, null, overwrite, FileShare.None );
    }

    /// <summary>
    /// Opens the file in write-only mode with the specified <see cref="FileShare"/> value and without the 'overwrite' behaviour.
    /// </summary>
    /// <remarks>
    ///	The 'overwrite' behaviour depends upon the value of the <b>overwrite</b> parameter. If this 
    /// parameter value is <b>true</b>, the file's content will be erased.
    /// </remarks>
    /// <param name="overwrite">A Boolean value specifying if the file's content be erased if the file already exists.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    public Stream OpenWrite( bool overwrite, FileShare share )
    {
      return this.OpenWrite( FileSystemEvents.Empty, null, overwrite, share );
    }

    /// <summary>
    /// Opens the file in write-only mode with the <see cref="FileShare"/> value of <see cref="FileShare.None"/>,
    /// uses the <see cref="FileSystemEvents"/> object to report file system activities and without the 'overwrite' behaviour.
    /// </summary>
    /// <remarks>
    /// The 'overwrite' behaviour depends upon the value of the <b>overwrite</b> parameter. If this 
    /// parameter value is <b>true</b>, the file's content will be erased.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="overwrite">A Boolean value specifying if the file's content be erased if the file already exists.</param>
    public Stream OpenWrite( FileSystemEvents events, object userData, bool overwrite )
    {
      return this.OpenWrite( events, userData, overwrite, FileShare.None );
    }

    /// <summary>
    /// Opens the file in write-only mode with the specified <see cref="FileShare"/> value, uses the 
    /// <see cref="FileSystemEvents"/> object to report file system activities and without the 'overwrite' behaviour.
    /// </summary>
    /// <remarks>
    /// The 'overwrite' behaviour depends upon the value of the <b>overwrite</b> parameter. If this 
    /// parameter value is <b>true</b>, the file's content will be erased.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="overwrite">A Boolean value specifying if the file's content be erased if the file already exists.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    public Stream OpenWrite( FileSystemEvents events, object userData, bool overwrite, FileShare share )
    {
      return this.OpenWrite( events, userData, overwrite, share, FileOptions.None );
    }

    /// <summary>
    /// Opens the file in write-only mode with the specified <see cref="FileShare"/> value and <see cref="FileOptions"/> values, 
    /// uses the <see cref="FileSystemEvents"/> object to report file system activities and without the 'overwrite' behaviour.
    /// </summary>
    /// <remarks>
    /// The 'overwrite' behaviour depends upon the value of the <b>overwrite</b> parameter. If this 
    /// parameter value is <b>true</b>, the file's content will be erased.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="overwrite">A Boolean value specifying if the file's content be erased if the file already exists.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    /// <param name="fileOptions">One of the 'FileOptions' values that gives additional options specifying how the file is opened.</param>
    public Stream OpenWrite( FileSystemEvents events, object userData, bool overwrite, FileShare share, FileOptions fileOptions )
    {
      return this.OpenWrite( events, userData, overwrite, null, share, fileOptions );
    }

    /// <summary>
    /// Opens the file in write-only mode with the specified <see cref="FileShare"/> and <see cref="FileOptions"/> values and 
    /// uses the <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <remarks>
    /// The 'overwrite' behaviour depends upon the value of the <b>overwrite</b> parameter. If this 
    /// parameter value is <b>true</b>, the file's content will be erased.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="overwrite">A Boolean value specifying if the file's content will be erased if the file already exists.</param>
    /// <param name="sourceFileHint">Indicates the source file of the data being written for additional information about the appropriate processing to undertake.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    /// <param name="fileOptions">One of the 'FileOptions' values that gives additional options specifying how the file is opened.</param>
    public Stream OpenWrite( FileSystemEvents events, object userData, bool overwrite, AbstractFile sourceFileHint, FileShare share, FileOptions fileOptions )
    {
      return this.OpenWrite( events, userData, overwrite, sourceFileHint, share, fileOptions, false, null );
    }

    /// <summary>
    /// Opens the file in write-only mode with the specified <see cref="FileShare"/> and <see cref="FileOptions"/> values and 
    /// uses the <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <remarks>
    /// The 'overwrite' behaviour depends upon the value of the <b>overwrite</b> parameter. If this 
    /// parameter value is <b>true</b>, the file's content will be erased.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="overwrite">A Boolean value specifying if the file's content will be erased if the file already exists.</param>
    /// <param name="sourceFileHint">Indicates the source file of the data being written for additional information about the appropriate processing to undertake.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    /// <param name="fileOptions">One of the 'FileOptions' values that gives additional options specifying how the file is opened.</param>
    /// <param name="openPhysicalStreamOnly">Indicates that the physical output stream should be opened, bypassing other possible processing.</param>
    /// <param name="outputStream">An optional output <see cref="Stream"/> to use instead of opening an output stream.</param>
    [SuppressMessage( "Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "This exception is raised in order to prevent a crash if it would be raised withing the context of the call back functions." )]
    [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The following parameter is checked." )]
    public Stream OpenWrite( FileSystemEvents events, object userData, bool overwrite, AbstractFile sourceFileHint, FileShare share, FileOptions fileOptions, bool openPhysicalStreamOnly, Stream outputStream )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );
        session.CurrentItem = this;

        // Implementations that take a source hint receive the extra arguments. Any other
        // implementation gets the basic DoOpenWrite, and sourceFileHint, openPhysicalStreamOnly
        // and outputStream are then ignored.
        IFileOperationSourceHint sourceHint = this as IFileOperationSourceHint;

        if( sourceHint == null )
          return this.DoOpenWrite( session, overwrite, share, fileOptions );
        else
          return sourceHint.DoOpenWrite( session, overwrite, sourceFileHint, share, fileOptions, openPhysicalStreamOnly, outputStream );
      }
      catch( Exception ex )
      {
        if( FileSystemItem.PrepareException( this, ref ex ) )
          throw;
        else
          throw ex;
      }
    }

    #endregion

    #region CreateWrite( ... ) methods

    /// <summary>
    /// Opens a file in write-only mode with the <see cref="FileShare"/> value of <see cref="FileShare.None"/>.
    /// </summary>
    public Stream CreateWrite()
    {
      return this.CreateWrite( FileSystemEvents.Empty, null, FileShare.None );
    }

    /// <summary>
    /// Opens a file in write-only mode with the specified <see cref="FileShare"/> value.
    /// </summary>
    /// <remarks>
    /// The <b>CreateWrite</b> methods create a file, if it does not exist, or open a file in write-only mode without the 'overwrite' behaviour
    /// if it already exists.
    /// </remarks>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    public Stream CreateWrite( FileShare share )
    {
      return this.CreateWrite( FileSystemEvents.Empty, null, share );
    }

    /// <summary>
    /// Opens a file in write-only mode with the <see cref="FileShare"/> value of <see cref="FileShare.None"/> and
    /// uses the <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <remarks>
    /// The <b>CreateWrite</b> methods create a file, if it does not exist, or open a file in write-only mode without the 'overwrite' behaviour
    /// if it already exists.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    public Stream CreateWrite( FileSystemEvents events, object userData )
    {
      return this.CreateWrite( events, userData, FileShare.None );
    }

    /// <summary>
    /// Opens a file in write-only mode with the specified <see cref="FileShare"/> value and
    /// uses the <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <remarks>
    /// The <b>CreateWrite</b> methods create a file, if it does not exist, or open a file in write-only mode without the 'overwrite' behaviour
    /// if it already exists.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    public Stream CreateWrite( FileSystemEvents events, object userData, FileShare share )
    {
      return this.CreateWrite( events, userData, share, FileOptions.None );
    }

    /// <summary>
    /// Opens a file in write-only mode with the specified <see cref="FileShare"/> and <see cref="FileOptions"/> values and
    /// uses the <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <remarks>
    /// The <b>CreateWrite</b> methods create a file, if it does not exist, or open a file in write-only mode without the 'overwrite' behaviour
    /// if it already exists.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    /// <param name="fileOptions">One of the 'FileOptions' values that gives additional options specifying how the file is opened.</param>
    public Stream CreateWrite( FileSystemEvents events, object userData, FileShare share, FileOptions fileOptions )
    {
      return this.CreateWrite( events, userData, null, share, fileOptions );
    }

    /// <summary>
    /// Opens a file in write-only mode with the specified <see cref="FileShare"/> and <see cref="FileOptions"/> values and
    /// uses the <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <remarks>
    /// The <b>CreateWrite</b> methods create a file, if it does not exist, or open a file in write-only mode without the 'overwrite' behaviour
    /// if it already exists.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="sourceFileHint">Indicates the source file of the data being written for additional information about the appropriate processing to undertake.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    /// <param name="fileOptions">One of the 'FileOptions' values that gives additional options specifying how the file is opened.</param>
    public Stream CreateWrite( FileSystemEvents events, object userData, AbstractFile sourceFileHint, FileShare share, FileOptions fileOptions )
    {
      return this.CreateWrite( events, userData, sourceFileHint, share, fileOptions, false, null );
    }

    /// <summary>
    /// Opens a file in write-only mode with the specified <see cref="FileShare"/> and <see cref="FileOptions"/> values and
    /// uses the <see cref="FileSystemEvents"/> object to report file system activities.
    /// </summary>
    /// <remarks>
    /// The <b>CreateWrite</b> methods create a file, if it does not exist, or open a file in write-only mode without the 'overwrite' behaviour
    /// if it already exists.
    /// </remarks>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="sourceFileHint">Indicates the source file of the data being written for additional information about the appropriate processing to undertake.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    /// <param name="fileOptions">One of the 'FileOptions' values that gives additional options specifying how the file is opened.</param>
    /// <param name="openPhysicalStreamOnly">Indicates that the physical output stream should be opened, bypassing other possible processing.</param>
    /// <param name="outputStream">An optional output <see cref="Stream"/> to use instead of opening an output stream.</param>
    [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The following parameters are checked." )]
    public Stream CreateWrite( FileSystemEvents events, object userData, AbstractFile sourceFileHint, FileShare share, FileOptions fileOptions, bool openPhysicalStreamOnly, Stream outputStream )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );

        // Batch updates on this item's file system are grouped until the returned stream is handed
        // back. Opening the stream happens inside the batch.
        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        {
          // The session is told about one item before processing starts, so progress counts
          // include the file being created.
          session.OnNewItemToProcess( null, null );

          AbstractFolder parentFolder = this.ParentFolder;

          // A missing parent folder chain is built first, because creating the file would
          // otherwise fail.
          if( !parentFolder.Exists )
            parentFolder.BuildAndListCreate( session );

          session.OnProcessingNewItem( this, null, false );

          try
          {
            // The same dispatch as in OpenWrite applies. Without the interface, the hint, the
            // physical-stream flag and outputStream have no effect.
            IFileOperationSourceHint sourceHint = this as IFileOperationSourceHint;

            if( sourceHint == null )
              return this.DoCreateWrite( session, share, fileOptions );
            else
              return sourceHint.DoCreateWrite( session, sourceFileHint, share, fileOptions, openPhysicalStreamOnly, outputStream );
          }
          finally
          {
            // Completion is always raised, even when opening fails. The returned stream itself
            // stays open for the caller to write to and close.
            session.OnCompletion();
          }
        }
      }
      catch( Exception ex )
      {
        if( FileSystemItem.PrepareException( this, ref ex ) )
          throw;
        else
          throw ex;
      }
    }

    #endregion

    #region CopyTo( ... ) methods

    /// <summary>
    /// Copies an item to another target item.
    /// </summary>
    /// <param name="destinationFile">The <see cref="AbstractFile"/> object where the copy will be written to.</param>
    /// <param name="replaceIfExists">A boolean value specifying if the source needs to replace the item in case they have the same name.</param>
    /// <see cref="MoveTo"/>
    [SuppressMessage( "Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "The validation code in the 'catch' block does not cause problem in the stack trace calls." )]
    public FileSystemItem CopyTo( AbstractFile destinationFile, bool replaceIfExists )
    {
      return this.CopyTo( FileSystemEvents.Empty, null, destinationFile, replaceIfExists );
    }

    /// <summary>
    /// Copies an item to another target item, with the possibility of redirecting the error and progression events.
    /// </summary>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="destinationFile">The <see cref="AbstractFile"/> object where the copy will be written to.</param>
    /// <param name="replaceIfExists">A boolean value specifying if the source needs to replace the item in case they have the same name.</param>
    /// <see cref="MoveTo"/>
    [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The following parameter is checked by the called method." )]
    [SuppressMessage( "Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "The validation code in the 'catch' block does not cause problem in the stack trace calls." )]
    public FileSystemItem CopyTo( FileSystemEvents events, object userData, AbstractFile destinationFile, bool replaceIfExists )
    {
      if( destinationFile == null )
        throw new ArgumentNullException( "destinationFile" );

      if( events == null )
        throw new ArgumentNullException( "events" );

      // The session is created outside the try block. A failure while creating it is therefore not
      // passed through PrepareException.
      FileSystemEventsSession session = this.CreateSession( events, userData, destinationFile );

      try
      {
        // Only the destination side is batched, because a copy changes only the destination.
        // MoveTo also batches the source, which it removes.
        using( new AutoBatchUpdate( destinationFile.BatchUpdateable, events, userData ) )
        {
          session.OnNewItemToProcess( this, destinationFile );
          return this.ListCopyTo( session, replaceIfExists );
        }
      }
      catch( Exception ex )
      {
        if( FileSystemItem.PrepareException( this, ref ex ) )
          throw;
        else
          throw ex;
      }
    }

    #endregion

    #region MoveTo( ... ) methods

    /// <summary>
    /// Moves an item to another point in the file system, overwriting a pre-existing file if it exists.
    /// </summary>
    /// <param name="destinationFile">The <see cref="AbstractFile"/> object where the copy will be written to.</param>
    /// <param name="replaceIfExists">A boolean value specifying if the source needs to replace the item in case they have the same name.</param>
    /// <see cref="CopyTo"/>
    [SuppressMessage( "Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "The validation code in the 'catch' block does not cause problem in the stack trace calls." )]
    public FileSystemItem MoveTo( AbstractFile destinationFile, bool replaceIfExists )
    {
      return this.MoveTo( FileSystemEvents.Empty, null, destinationFile, replaceIfExists );
    }

    /// <summary>
    /// Moves an item to another point in the file system, with the possibility of redirecting the error and progression events, 
    /// and overwriting a pre-existing file if it exists.
    /// </summary>
    /// <param name="events">The <see cref="FileSystemEvents"/> object to use to report file system activities.</param>
    /// <param name="userData">The user data that will be made accessible through the <see cref="FileSystemEventsSession"/> object passed to the file system events.</param>
    /// <param name="destinationFile">The <see cref="AbstractFile"/> object where the copy will be written to.</param>
    /// <param name="replaceIfExists">A boolean value specifying if the source needs to replace the item in case they have the same name.</param>
    /// <see cref="CopyTo"/>
    [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The following parameter is checked." )]
    [SuppressMessage( "Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "The validation code in the 'catch' block does not cause problem in the stack trace calls." )]
    public FileSystemItem MoveTo( FileSystemEvents events, object userData, AbstractFile destinationFile, bool replaceIfExists )
    {
      if( destinationFile == null )
        throw new ArgumentNullException( "destinationFile" );

      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession session = this.CreateSession( events, userData, destinationFile );

        // Both the source and destination file systems are batched, because a move changes both.
        // The destination batch is disposed first.
        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        using( new AutoBatchUpdate( destinationFile.BatchUpdateable, events, userData ) )
        {
          session.OnNewItemToProcess( this, destinationFile );
          return this.ListMoveTo( session, replaceIfExists );
        }
      }
      catch( Exception ex )
      {
        if( FileSystemItem.PrepareException( this, ref ex ) )
          throw;
        else
          throw ex;
      }
    }

    #endregion

    #region DoCopyTo() methods

    /// <summary>
    /// Performs the actual Copy operation.
    /// </summary>
    /// <param name="session">A <see cref="FileSystemEventsSession"/> object, which is useful for correctly raising events.</param>
    /// <param name="destination">A <see cref="FileSystemItem"/> object that is the destination of the copy operation.</param>
    /// <param name="replaceExistingFiles">Indicates if replacing of existing items is allowed.</param>
    protected override void DoCopyTo( FileSystemEventsSession session, FileSystemItem destination, bool replaceExistingFiles )
    {
      Stream sourceStream;
      AbstractFile destinationFile;
      Stream destinationStream;
      bool created;
      byte[] buffer;
      int bufferOffset;
      int bufferSize;

      // Setup opens both streams and allocates the buffer. It cleans up after itself when it
      // throws, so the finally below is only reached once setup has succeeded.
      this.DoCopyToSetup( session, destination, replaceExistingFiles, null, out sourceStream, out destinationFile, out destinationStream, out created, out buffer, out bufferOffset, out bufferSize );

      Exception exception;
      bool copied = false;

      try
      {
        // Passing throwException as true makes any copy failure propagate right away. The finally
        // block still closes the streams, then deletes a partially created destination, so that a
        // retry starts anew.
        this.DoCopyToLoop( session, destination, replaceExistingFiles, sourceStream, destinationFile, destinationStream, created, buffer, bufferOffset, bufferSize, null, true, out exception, null );
        copied = true;
      }
      finally
      {
        // The streams must be closed before DoCopyToComplete runs. Deleting a created file, or
        // applying properties to it, could otherwise fail while it is still open for writing.
        if( sourceStream != null )
          sourceStream.Close(); // Don't by pass basic close mechanism

        if( destinationStream != null )
          destinationStream.Close(); // Don't by pass basic close mechanism

        if( !copied )
          this.DoCopyToComplete( session, destination, replaceExistingFiles, destinationFile, created, false, null );
      }

      // Reaching this line means the loop did not throw. In that case exception is always null and
      // success is always true.
      this.DoCopyToComplete( session, destination, replaceExistingFiles, destinationFile, created, exception == null, exception );
    }

    /// <summary>
    /// Sets up the DoCopyTo operation to allow progressive operation (for threaded processing, for example).
    /// </summary>
    [SuppressMessage( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Needs to be fixed." )]
    public void DoCopyToSetup( FileSystemEventsSession session, FileSystemItem destination, bool replaceExistingFiles, Stream outputStream, out Stream sourceStream, out AbstractFile destinationFile, out Stream destinationStream, out bool created, out byte[] buffer, out int bufferOffset, out int bufferSize )
    {
      // The cast throws InvalidCastException when destination is not a file. BuildList replaces a
      // folder destination with a file inside that folder before this point is reached.
      destinationFile = ( AbstractFile )destination;

      bool exists;
      bool destinationExists;

      // Validation runs before anything is opened or created. It throws when the source is
      // missing, when the source is the same file as the destination, or when an existing
      // destination may not be replaced or is read-only.
      this.ValidateDoCopyToContext( destinationFile, replaceExistingFiles, false, out exists, out destinationExists );

      // Make sure the options are set correctly
      session.Events.BeginSubOperation();

      try
      {
        // Properties are applied before the destination is opened, so an implementation can pick
        // them up when it creates or opens the file. ApplyPropertiesTo repeats this after the data
        // has been written.
        destinationFile.ApplyPropertiesFrom( session.Events, session.UserData, this );
      }
      finally
      {
        session.Events.EndSubOperation();
      }

      // These are reset before the try block so the catch block can tell exactly what was acquired
      // before the failure.
      created = false;

      sourceStream = null;
      destinationStream = null;
      buffer = null;

      try
      {
        // Open the files for reading and writing.
        FileShare automaticReadFileShare = this.GetAutomaticReadFileShare();
        // SequentialScan tells the operating system that the source is read once from start to
        // end, which suits a chunked copy.
        sourceStream = this.OpenRead( session.Events, session.UserData, automaticReadFileShare, FileOptions.SequentialScan );

        destinationStream = null;

        session.Events.BeginSubOperation();

        try
        {
          FileShare automaticWriteFileShare = destinationFile.GetAutomaticWriteFileShare();

          // The existence result from validation is reused here rather than queried again. If the
          // destination appears or disappears in between, OpenWrite or CreateWrite reports the
          // problem.
          if( destinationExists )
            destinationStream = destinationFile.OpenWrite( session.Events, session.UserData, replaceExistingFiles, this, automaticWriteFileShare, FileOptions.None, false, outputStream );
          else
          {
            destinationStream = destinationFile.CreateWrite( session.Events, session.UserData, this, automaticWriteFileShare, FileOptions.None, false, outputStream );
            // This is set only after CreateWrite returns. If creation throws, the catch block does
            // not delete a file it may not own.
            created = true;
          }
        }
        finally
        {
          session.Events.EndSubOperation();
        }

        bufferOffset = 0;
        // The destination chooses the chunk size, using its own override of GetStreamBufferSize.
        // The default comes from DefaultStreamBufferSize, which is always greater than 0.
        bufferSize = destinationFile.GetStreamBufferSize( session, sourceStream, destinationStream, destinationFile );
        buffer = new byte[ bufferSize ];
      }
      catch
      {
        // On failure, whatever was acquired is released in reverse order and close errors are
        // swallowed. The destination is closed before it is deleted, and the original exception is
        // rethrown.
        if( destinationStream != null )
        {
          try
          {
            destinationStream.Close();
          }
          catch
          {
          }

          destinationStream = null;
        }

        if( sourceStream != null )
        {
          try
          {
            sourceStream.Close();
          }
          catch
          {
          }

          sourceStream = null;
        }

        // Only a file created by this setup is removed. A destination that already existed is
        // never deleted.
        if( created )
        {
          try
          {
            destinationFile.Delete();
          }
          catch
          {
          }
        }

        throw;
      }
    }

    /// <summary>
    /// Process the DoCopyTo operation in between the setup and complete phases.
    /// </summary>
    public void DoCopyToLoop( FileSystemEventsSession session, FileSystemItem destination, bool replaceExistingFiles, Stream sourceStream, AbstractFile destinationFile, Stream destinationStream, bool created, byte[] buffer, int bufferOffset, int bufferSize, ByteProgressionEventArgs byteProgressionEventArgs, bool throwException, out Exception exception, Xceed.FileSystem.Threading.IMultiThreadItem multiThreadItem )
    {
      exception = null;

      try
      {
        int lastBytesRead = 0;
        int bytesRead;
        // The abort flag is checked before each Read, so an abort stops the copy between chunks
        // and never in the middle of one. A chunk that has already been read is always written
        // before the loop tests the flag again.
        while( ( ( multiThreadItem == null ) || ( multiThreadItem.Aborted == false ) ) && ( ( bytesRead = sourceStream.Read( buffer, bufferOffset, bufferSize ) ) > 0 ) )
        {
          // Progress for a chunk is reported only when the next chunk has been read, so each
          // report lags one chunk behind. The final chunk is never reported here. The caller
          // accounts for it, as FileMultiThreadItem.Process does with OnBytesCompleted.
          if( lastBytesRead > 0 )
          {
            if( byteProgressionEventArgs == null )
              session.OnBytesProcessed( lastBytesRead );
            else
              session.OnBytesProcessed( byteProgressionEventArgs, lastBytesRead );
          }

          // This holds only the size of the last chunk, not a running total. With a 65536-byte
          // buffer and a 150000-byte source, the reads return 65536, 65536 and 18928 bytes. The
          // loop reports 65536 twice, and the last 18928 bytes are never reported.
          lastBytesRead = bytesRead;
          // Only bytesRead bytes are written, never bufferSize. A short read, such as the end of
          // the stream or a network source, must not copy stale bytes from the previous chunk.
          destinationStream.Write( buffer, bufferOffset, bytesRead );
        }
      }
      catch( IOException ex )
      {
        exception = new FileSystemIOException( "An I/O exception occurred while copying the data from the item to its destination.", this, ex );

        // When throwException is false, as on background threads, the error is only returned
        // through the out parameter. DoCopyToComplete later rethrows it on the thread that
        // completes the copy.
        if( throwException )
          throw exception;
      }
      catch( Exception ex )
      {
        exception = ex;

        // The bare throw keeps the original stack trace. The value stored in exception is the same
        // object.
        if( throwException )
          throw;
      }
    }

    /// <summary>
    /// Performs the last steps of a DoCopyTo or equivalent type of method.
    /// </summary>
    [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The validations in the catch blocks do not cause problems." )]
    public void DoCopyToComplete( FileSystemEventsSession session, FileSystemItem destination, bool replaceExistingFiles, AbstractFile destinationFile, bool created, bool success, Exception exception )
    {
      // Only a destination that this copy created is deleted on failure. A file that already
      // existed and was being overwritten is left as it is, even if it now holds partial data.
      if( !success )
      {
        if( created )
        {
          // The delete is best effort. A second failure here must not hide the original error,
          // which is rethrown below.
          try
          {
            destinationFile.Delete();
          }
          catch
          {
          }
        }
      }

      // An exception takes precedence over success. Even if success is true, a stored exception is
      // still wrapped and thrown, and the destination properties are not applied.
      if( exception != null )
        throw new FileSystemIOException( "An exception was thrown in a background thread. See the InnerException(s) for details", this, exception );
      else
      {
        // A failure with no stored exception, such as an aborted background copy, ends quietly.
        // The partial destination has already been removed above when it was created by this copy.
        if( !success )
          return;

        // Make sure the options are set correctly
        session.Events.BeginSubOperation();

        try
        {
          this.ApplyPropertiesTo( session.Events, session.UserData, destinationFile );
        }
        finally
        {
          session.Events.EndSubOperation();
        }
      }
    }

    #endregion

    #region DoCreateWrite() methods

    /// <summary>
    /// When overridden in a derived class, performs the create write operation.
    /// </summary>
    /// <param name="session">The <see cref="FileSystemEventsSession"/> that the operation will be performed within.</param>
    /// <param name="share">One of the <b>FileShare </b> values that specifies the type of access other processes have to the file.</param>
    /// <param name="fileOptions">One of the <b>FileOptions </b> values that gives additional options specifying how the file is opened.</param>
    protected virtual Stream DoCreateWrite( FileSystemEventsSession session, FileShare share, FileOptions fileOptions )
    {
      // DoCreateWrite refuses to touch an existing file. CreateWrite callers therefore have to
      // check existence first, as DoCopyToSetup does.
      if( this.Exists )
        throw new ItemAlreadyExistsException( this );

      session.Events.BeginSubOperation();

      try
      {
        this.DoCreate( session );
        // Overwrite is true because the file was just created empty by DoCreate.
        return this.DoOpenWrite( session, true, share, fileOptions );
      }
      finally
      {
        session.Events.EndSubOperation();
      }
    }

    #endregion


    #region BuildList Methods

    protected internal override void BuildList( FileSystemEventsSession session, FileSystemItem destination, bool forward, bool recursive, bool includeFolders, Filter[] filters )
    {
      // If destination is a folder, we are not copying a file, but the whole file in a folder :
      if( destination is AbstractFolder )
        destination = ( ( AbstractFolder )destination ).GetFile( this.Name );

      // A file that fails any filter is dropped silently, and nothing is queued for it.
      if( Filter.IsItemMatchingAll( this, filters ) )
      {
        session.OnNewItemToProcess( this, destination );
      }
    }

    #endregion

    #region Protected DoCopyTo Methods to Override

    /// <summary>
    /// When overriden in a derived class, calculates the stream buffer size to use when copying items.
    /// </summary>
    /// <remarks>
    /// If the method is not overriden, the value of the <see cref="AbstractFile.DefaultStreamBufferSize"/> static
    /// property is returned.
    /// </remarks>
    /// <param name="session">The <see cref="FileSystemEventsSession"/> that the operation will be performed within.</param>
    /// <param name="sourceStream">The source stream to use in the copy operation.</param>
    /// <param name="destinationStream">The destination stream to use in the copy operation.</param>
    /// <param name="destinationFile">The destination file to use in the copy operation.</param>
    protected virtual int GetStreamBufferSize( FileSystemEventsSession session, Stream sourceStream, Stream destinationStream, FileSystemItem destinationFile )
    {
      return AbstractFile.DefaultStreamBufferSize;
    }

    /// <summary>
    /// Gets the value of the <see cref="FileShare"/> setting that need to be passed to <see cref="AbstractFile.OpenRead(FileSystemEvents,object,FileShare,FileOptions)"/>
    /// method to open the <see cref="AbstractFile"/> when doing an automatic duplication (<see cref="AbstractFile.DoCopyTo"/> or as a source file in
    /// <see cref="AbstractFile.OpenWrite(FileSystemEvents,object,bool,AbstractFile,FileShare,FileOptions)"/> method, for example.
    /// </summary>
    /// <remarks>
    /// By default, this methods returns <see cref="FileShare.Read"/>, meaning that all other processes or threads can read from the existing item
    /// while the copy is in process. Derived classes may override this method to change the <see cref="FileShare"/> value to match
    /// their specific requirements.
    /// </remarks>
    protected virtual FileShare GetAutomaticReadFileShare()
    {
      return FileShare.Read;
    }

    /// <summary>
    /// Gets the value of the <see cref="FileShare"/> setting that need to be passed to <see cref="AbstractFile.OpenWrite(FileSystemEvents,object,bool,FileShare)"/>
    /// method to open the <see cref="AbstractFile"/> when doing an automatic duplication (<see cref="AbstractFile.DoCopyTo"/>, for example), 
    /// or any other methads that call OpenWrite internally, like <see cref="AbstractFile.OpenWrite(FileSystemEvents,object,bool,AbstractFile,FileShare,FileOptions)"/> and
    /// </summary>
    /// <remarks>
    /// By default, this methods returns <see cref="FileShare.None"/>, meaning that no other processes or threads can read or write to the existing item
    /// while the copy is in process. Derived classes may override this method to change the <see cref="FileShare"/> value to match
    /// their specific requirements.
    /// </remarks>
    protected virtual FileShare GetAutomaticWriteFileShare()
    {
      return FileShare.None;
    }

    /// <summary>
    /// When overridden in a derived class, validates the given destination as one valid for a do copy operation.
    /// </summary>
    /// <param name="destinationFile">The destination <see cref="AbstractFile"/> to validate.</param>
    /// <param name="replaceExistingFiles">Indicates if replacing of existing items is allowed.</param>
    /// <param name="allowAppend">Indicates if appending to <i>destinationFile</i> is allowed.</param>
    /// <param name="exists">Indicates if the current file already exists.</param>
    /// <param name="destinationExists">Indicates if <i>destinationFile</i> already exists.</param>
    protected virtual void ValidateDoCopyToContext( AbstractFile destinationFile, bool replaceExistingFiles, bool allowAppend, out bool exists, out bool destinationExists )
    {
      AbstractFile.ValidateDoCopyToContext( this, destinationFile, replaceExistingFiles, allowAppend, out exists, out destinationExists );
    }

    /// <summary>
    /// When overridden in a derived class, validates the item to make sure it is valid as a destination file for a DoCopyTo operation.
    /// </summary>
    /// <param name="source">The source <see cref="FileSystemItem"/> of the DoCopyTo operation.</param>
    /// <param name="sourceExists">Indicates if the source file already exists.</param>
    /// <param name="replaceExistingFiles">Indicates if replacing of existing items is allowed.</param>
    /// <param name="destinationExists">Indicates if the current item already exists.</param>
    protected virtual void ValidateDoCopyToContextAsDestination( FileSystemItem source, bool sourceExists, bool replaceExistingFiles, out bool destinationExists )
    {
      AbstractFile.ValidateDoCopyToContextAsDestination( source, sourceExists, this, replaceExistingFiles, false, out destinationExists );
    }

    /// <summary>
    /// Default validation implementation for a DoCopyTo operation.
    /// </summary>
    /// <param name="source">The source <see cref="FileSystemItem"/> of the DoCopyTo operation.</param>
    /// <param name="destinationFile">The destination <see cref="AbstractFile"/> to validate.</param>
    /// <param name="replaceExistingFiles">Indicates if replacing of existing items is allowed.</param>
    /// <param name="allowAppend">Indicates if appending to <i>destinationFile</i> is allowed.</param>
    /// <param name="exists">Indicates if the current file already exists.</param>
    /// <param name="destinationExists">Indicates if <i>destinationFile</i> already exists.</param>
    [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The following parameter is checked." )]
    protected static void ValidateDoCopyToContext( FileSystemItem source, AbstractFile destinationFile, bool replaceExistingFiles, bool allowAppend, out bool exists, out bool destinationExists )
    {
      // The source must exist. The result is also returned to callers as exists.
      if( !( exists = source.Exists ) )
        throw new ItemDoesNotExistException( source );

      // Copying a file onto itself is rejected before the destination check. Opening it for
      // reading and then for writing with FileShare.None would otherwise conflict or truncate the
      // source.
      if( source.IsSameAs( destinationFile ) )
        throw new FileSystemNotSupportedException( "Cannot copy a file onto itself.", source );

      // Validate the destination
      destinationFile.ValidateDoCopyToContextAsDestination( source, exists, replaceExistingFiles, out destinationExists );
    }

    /// <summary>
    /// Default validation implementation for a DoCopyTo operation.
    /// </summary>
    /// <param name="source">The source <see cref="FileSystemItem"/> of the DoCopyTo operation.</param>
    /// <param name="sourceExists">Indicates if the source file already exists.</param>
    /// <param name="destinationFile">The destination <see cref="AbstractFile"/> to validate.</param>
    /// <param name="replaceExistingFiles">Indicates if replacing of existing items is allowed.</param>
    /// <param name="allowAppend">Indicates if appending to <i>destinationFile</i> is allowed.</param>
    /// <param name="destinationExists">Indicates if <i>destinationFile</i> already exists.</param>
    [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The following parameter is checked." )]
    protected static void ValidateDoCopyToContextAsDestination( FileSystemItem source, bool sourceExists, AbstractFile destinationFile, bool replaceExistingFiles, bool allowAppend, out bool destinationExists )
    {
      // This is an assignment, not a comparison, so destinationExists is always set before any
      // exception is thrown.
      if( destinationExists = destinationFile.Exists )
      {
        // An existing destination is accepted only when replacing or appending is allowed.
        if( ( replaceExistingFiles == false ) && ( allowAppend == false ) )
          throw new ItemAlreadyExistsException( destinationFile );

        // A read-only destination is rejected even when replacement is allowed.
        if( ( destinationFile.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
          throw new ItemIsReadOnlyException( destinationFile );
      }
    }

    #endregion

    #region Private Type

    /// <summary>
    /// FileMultiThreadItem splits DoCopyTo into Setup, Process, ProcessEnded and Complete so the
    /// copy can run on a background thread. The streams and buffer from Setup are kept in fields
    /// between those phases.
    /// </summary>
    internal class FileMultiThreadItem : FileSystemMultiThreadItem
    {
      public FileMultiThreadItem( FileSystemEventsSession session, ItemPair itemPair, bool replaceExistingFiles )
        : base( session, itemPair, replaceExistingFiles )
      {
        m_sourceFile = ( AbstractFile )itemPair.current;
        m_destination = itemPair.target;
      }

      public override bool CanBeProcessed()
      {
        return true;
      }

      public override void Setup( Stream bufferStream )
      {
        base.Setup( bufferStream );
        // bufferStream is passed as outputStream. Writes may then go to the supplied stream
        // instead of the physical destination, which OpenPhysicalDestination opens separately.
        m_sourceFile.DoCopyToSetup( this.SessionInternal, m_destination, this.ReplaceExistingFilesInternal, bufferStream, out m_sourceStream, out m_destinationFile, out m_destinationStream, out m_created, out m_buffer, out m_bufferOffset, out m_bufferSize );
      }

      public override void Process( out Exception exception )
      {
        // throwException is false, so failures are only returned through the out parameter.
        // Passing this lets the loop stop between chunks once Aborted is set.
        m_sourceFile.DoCopyToLoop( this.SessionInternal, m_destination, this.ReplaceExistingFilesInternal, m_sourceStream, m_destinationFile, m_destinationStream, m_created, m_buffer, m_bufferOffset, m_bufferSize, this.ByteProgressionEventArgsInternal, false, out exception, this );
        // This accounts for the last chunk, which the loop never reports.
        this.SessionInternal.OnBytesCompleted( this.ByteProgressionEventArgsInternal );
      }

      public override void ProcessEnded( Exception exception )
      {
        // The fields are cleared after closing, so a second call does nothing. Closing here,
        // before Complete, lets a failed copy delete the file it created.
        if( m_sourceStream != null )
        {
          m_sourceStream.Close();
          m_sourceStream = null;
        }

        if( m_destinationStream != null )
        {
          m_destinationStream.Close();
          m_destinationStream = null;
        }
      }

      public override void Complete( bool success, Exception exception )
      {
        // Progress reported for a failed copy is rolled back, so the totals count only finished
        // data.
        if( !success )
          this.SessionInternal.OnUndoBytesProcessed( this.ByteProgressionEventArgsInternal );

        m_sourceFile.DoCopyToComplete( this.SessionInternal, m_destination, this.ReplaceExistingFilesInternal, m_destinationFile, m_created, success, exception );

        // For a copied file item this raises completed-byte progress a second time, after Process
        // has already done so; a failed file's bytes stay undone.
        if( success && ( this.ItemPairInternal.current is AbstractFile ) )
          this.SessionInternal.OnBytesCompleted( this.ByteProgressionEventArgsInternal );

        base.Complete( success, exception );
      }

      public override Stream OpenPhysicalDestination()
      {
        this.SessionInternal.Events.BeginSubOperation();
        Stream stream;

        try
        {
          FileShare automaticWriteFileShare = m_destinationFile.GetAutomaticWriteFileShare();

          // openPhysicalStreamOnly is true and outputStream is null, so the real destination is
          // opened without the buffering that Setup used.
          if( m_destinationFile.Exists )
            stream = m_destinationFile.OpenWrite( this.SessionInternal.Events, this.SessionInternal.UserData, this.ReplaceExistingFilesInternal, m_sourceFile, automaticWriteFileShare, FileOptions.None, true, null );
          else
            stream = m_destinationFile.CreateWrite( this.SessionInternal.Events, this.SessionInternal.UserData, m_sourceFile, automaticWriteFileShare, FileOptions.None, true, null );
        }
        finally
        {
          this.SessionInternal.Events.EndSubOperation();
        }

        return stream;
      }

      AbstractFile m_sourceFile;
      FileSystemItem m_destination;
      Stream m_sourceStream;
      AbstractFile m_destinationFile;
      Stream m_destinationStream;
      bool m_created;
      byte[] m_buffer;
      int m_bufferOffset;
      int m_bufferSize;
    }

    #endregion
  }
}
