/*
 * Represents one file entry inside a zip archive as an AbstractFile, so generic file-system code
 * can read, write, create, delete, rename and inspect it. Each instance holds only the entry's
 * normalized full name and a shared ZipHandler. Every property or operation looks the entry up
 * again by name, either through a ZipItemHandlerToken in a using block or through GetItem followed
 * by an AddReference/ReleaseReference pair, so no entry data is cached here. Many members pass
 * failures through PrepareException, which may substitute a different exception. The many public
 * read and write overloads funnel into one DoOpenRead and one full DoOpenWrite, which fill in
 * compression, encryption and text settings from the arguments or from the handler's defaults.
 */
using System;
using System.IO;

using Xceed.FileSystem;
using Xceed.Compression;
using Xceed.Utils.Paths;
using Xceed.Utils.Strings;
using Xceed.Utils.Data;

using Path = Xceed.Utils.Paths.Path;

namespace Xceed.Zip
{
  /// <summary>
  /// Implementing IFileOperationSourceHint lets copy operations pass a source-file hint, a
  /// physical-stream-only flag and an output stream down to the entry's OpenWrite, alongside the
  /// plain AbstractFile open and create paths.
  /// </summary>
  public class ZippedFile: AbstractFile, IFileOperationSourceHint
  {
    /// <summary>
    /// Convenience overload: no events are raised (FileSystemEvents.Empty) and no user data is
    /// attached.
    /// </summary>
    public ZippedFile(AbstractFile zipFile, string fileName)
      : this(FileSystemEvents.Empty, null, zipFile, fileName)
    { }

    /// <summary>
    /// Binds to the archive in zipFile and normalizes fileName into the entry's full name. The name
    /// is trimmed of trailing whitespace, checked, has alternate separators turned into the main
    /// one and gets a leading separator. For example "docs/readme.txt " becomes a separator,
    /// "docs", a separator, then "readme.txt". Names ending in a separator are refused because they
    /// denote folders. A path error is offered to the session, which may supply a corrected path
    /// and ask for a retry.
    /// </summary>
    public ZippedFile(FileSystemEvents events, object userData, AbstractFile zipFile, string fileName)
    {
      // The licence is checked before any argument, so an unlicensed call fails even when the
      // arguments are null.
      Licenser.VerifyLicense();

      if (events == null)
        throw new ArgumentNullException("events");

      if (zipFile == null)
        throw new ArgumentNullException("zipFile");

      if (fileName == null)
        throw new ArgumentNullException("fileName");

      // The session is created before the handler so that path errors in the validation loop below
      // can be reported through it.
      FileSystemEventsSession session = events.CreateSession(this, userData);

      try
      {
        m_zipHandler = ZipHandler.GetZipHandler(session, zipFile);
      }
      catch (Exception exception)
      {
        // m_zipHandler isn't assigned yet, so the overload taking zipFile explicitly is used
        // instead of the one reading LastZipFile. A non-null result is thrown in place of the
        // original; null means the original is rethrown with throw;, which keeps its stack trace.
        exception = PrepareException(exception, zipFile);

        if (exception != null)
          throw exception;

        throw;
      }

      // The reference is held only while the name is validated and is released in the finally,
      // whether validation succeeds or throws.
      m_zipHandler.AddReference();

      try
      {
        // correctedPath is passed by ref to OnPathException, so the session can replace the path.
        // On the first pass it equals the caller's name.
        string correctedPath = fileName;
        bool retry;

        do
        {
          retry = false;
          // fileName is reset from correctedPath at the start of each pass, so a retry never
          // starts from a partly normalized name.
          fileName = correctedPath;

          try
          {
            // Only trailing whitespace is removed; leading spaces stay part of the entry name.
            fileName = fileName.TrimEnd();

            // Checked after trimming, so a name of only spaces counts as empty.
            if( String.IsNullOrEmpty( fileName ) )
              throw new ArgumentException( "The file name is empty or contains only whitespace.", "fileName" );

            int index;

            // The character set comes from the InvalidChars override below. The detailed exception
            // records the first offending index and is handed to ThrowArgumentException.
            if( (index = fileName.IndexOfAny( this.InvalidChars )) != -1 )
            {
              Exception exception = new InvalidCharacterInPathException( fileName, index, this.InvalidChars, this );
              Xceed.Utils.Exceptions.ThrowException.ThrowArgumentException( "The file name contains invalid characters.", "fileName", exception );
            }

            // Converting to one separator first means a trailing alternate separator is caught by
            // the folder check, and the root-prefix test below sees either kind.
            fileName = fileName.Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar );

            if( fileName.EndsWith( Path.DirectorySeparatorString ) )
              throw new ArgumentException( "The file name represents a folder.", "fileName" );

            // Full names are rooted at the separator: "a.txt" becomes the separator followed by
            // "a.txt", while a name already starting with one is left as it is.
            if( !fileName.StartsWith( Path.DirectorySeparatorString ) )
              fileName = Path.DirectorySeparatorString + fileName;
          }
          catch (Exception exception)
          {
            // Any exception from the checks, including the ArgumentExceptions thrown above, goes
            // to the session. Only an explicit Retry loops again, using whatever correctedPath now
            // holds; any other answer rethrows the original exception.
            retry = (session.OnPathException(exception, GetType(), ref correctedPath) == ItemExceptionAction.Retry);

            if( !retry )
              throw;
          }
        }
        while( retry );
      }
      finally
      {
        m_zipHandler.ReleaseReference();
      }

      // Assigned only after validation succeeds. If the constructor throws, the handler is already
      // stored in m_zipHandler, so the finalizer still removes it.
      m_fullName = fileName;
    }

    public virtual CompressionLevel CompressionLevel
    {
      get
      {
        try
        {
          // An existing entry reports its own level; a new one, the level it will be written with.
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return itemToken.ItemHandler.Exists ? itemToken.ItemHandler.CompressionLevel : itemToken.ItemHandler.EffectiveCompressionLevel;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
      // For an existing entry this throws NotSupportedException, and that exception also passes
      // through PrepareException. For a new entry the value is stored as KnownCompressionLevel, to
      // be used when the entry is created.
      set
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            ZipItemHandler itemHandler = itemToken.ItemHandler;

            if (itemHandler.Exists)
              throw new NotSupportedException("The property can currently only be set when the item does not exist.");

            itemHandler.KnownCompressionLevel = value;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    /// <summary>
    /// Same rule as CompressionLevel: an existing entry reports its stored method and a new one its
    /// effective method, and the setter works only before the entry exists.
    /// </summary>
    public virtual CompressionMethod CompressionMethod
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return itemToken.ItemHandler.Exists ? itemToken.ItemHandler.CompressionMethod : itemToken.ItemHandler.EffectiveCompressionMethod;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
      set
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            ZipItemHandler itemHandler = itemToken.ItemHandler;

            if (itemHandler.Exists)
              throw new NotSupportedException("The property can currently only be set when the item does not exist.");

            itemHandler.KnownCompressionMethod = value;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    public virtual int Crc32
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return unchecked((int)itemToken.ItemHandler.Crc32);
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    /// <summary>
    /// Size of the entry's compressed data as the item handler reports it; DoSize gives the
    /// uncompressed size.
    /// </summary>
    public virtual long CompressedSize
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return itemToken.ItemHandler.CompressedSize;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    /// <summary>
    /// Per-entry comment. DoGetMetadata and DoSetMetadata carry this same comment when items are
    /// copied between zip locations.
    /// </summary>
    public virtual string Comment
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return itemToken.ItemHandler.FileComment;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
      set
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            itemToken.ItemHandler.FileComment = value;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    /// <summary>
    /// Encrypted, EncryptionMethod and EncryptionStrength only report the item handler's values.
    /// They have no setters here; encryption is chosen through the OpenWrite arguments or the
    /// handler defaults when the entry is written.
    /// </summary>
    public virtual bool Encrypted
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return itemToken.ItemHandler.Encrypted;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    public virtual EncryptionMethod EncryptionMethod
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return itemToken.ItemHandler.EncryptionMethod;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    public virtual int EncryptionStrength
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return itemToken.ItemHandler.EncryptionStrength;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    public virtual string EncryptionPassword
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            return itemToken.ItemHandler.KnownEncryptionPassword;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
      set
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            itemToken.ItemHandler.EncryptionPassword = value;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    /// <summary>
    /// Password kept on the entry for reading. The OpenRead overloads take their own password
    /// argument, while DoOpenRead without one uses the handler's DefaultDecryptionPassword.
    /// </summary>
    public virtual string DecryptionPassword
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            return itemToken.ItemHandler.KnownDecryptionPassword;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
      set
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            itemToken.ItemHandler.KnownDecryptionPassword = value;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    public virtual int DiskNumber
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            var diskNumber = itemToken.ItemHandler.DiskNumber;

            // The handler's value is shifted by one, except that uint.MaxValue is reported as 0.
            // For example, a stored 0 reports disk 1 and a stored 2 reports disk 3.
            if (diskNumber == uint.MaxValue)
              diskNumber = 0;
            else
              ++diskNumber;

            return (int)diskNumber;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    /// <summary>
    /// Unlike the other public properties above, neither accessor passes errors through
    /// PrepareException, so exceptions reach the caller unchanged.
    /// </summary>
    public ExtraHeaders ExtraHeaders
    {
      get
      {
        ExtraHeaders extraHeaders = ExtraHeaders.None;

        using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
        {
          // Only three signatures are recognized; any other header in the list is skipped and adds
          // no flag. An entry with file-times and Unicode headers reports FileTimes | Unicode.
          foreach (var item in itemToken.ItemHandler.ExtraHeaders)
          {
            switch (item.Signature)
            {
              case FileTimesExtraHeader.ExtraSignature:
                extraHeaders |= ExtraHeaders.FileTimes;
                break;
              case ExtendedTimeStampExtraHeader.ExtraSignature:
                extraHeaders |= ExtraHeaders.ExtendedTimeStamp;
                break;

              case UnicodeExtraHeader.ExtraSignature:
                extraHeaders |= ExtraHeaders.Unicode;
                break;
            }
          }
        }

        return extraHeaders;
      }
      set
      {
        // Masking with the three known flags changes the value only if it has some other bit set.
        // Unicode | FileTimes passes unchanged, while any extra bit makes the masked value differ
        // and throws.
        if ((value & (ExtraHeaders.Unicode | ExtraHeaders.FileTimes | ExtraHeaders.ExtendedTimeStamp))
                != value)
          throw new ArgumentException("Unknown extra header flag.", "DefaultExtraHeaders");

        using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
        {
          try
          {
            // SetExtraHeaders works directly on the entry's own header list while the token is
            // held.
            ZipArchive.SetExtraHeaders(value, itemToken.ItemHandler.ExtraHeaders);
          }
          finally
          {
            // Placed in the finally so the archive is marked as needing an update even if
            // SetExtraHeaders throws partway.
            m_zipHandler.RequiresUpdate();
          }
        }
      }
    }

    /// <summary>
    /// The archive file last used by the handler; it is also the file that
    /// PrepareException(Exception) names.
    /// </summary>
    public override AbstractFile HostFile
    {
      get
      {
        return m_zipHandler.LastZipFile;
      }
    }

    /// <summary>
    /// Reports Unicode when the entry's LanguageEncoding flag is set and Standard otherwise. It has
    /// no setter; the write paths take DefaultTextEncoding from the handler.
    /// </summary>
    public virtual TextEncoding TextEncoding
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return itemToken.ItemHandler.LanguageEncoding ? TextEncoding.Unicode : TextEncoding.Standard;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    /// <summary>
    /// NonASCIIOnly when the entry's UnicodeOnNonASCIIOnly flag is set, Always otherwise. Like
    /// TextEncoding it is read-only, and writes use the handler's default policy.
    /// </summary>
    public virtual UnicodeUsagePolicy UnicodeUsagePolicy
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
            return itemToken.ItemHandler.UnicodeOnNonASCIIOnly ? UnicodeUsagePolicy.NonASCIIOnly : UnicodeUsagePolicy.Always;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    /// <summary>
    /// RelativeOffset and HeaderSize both read the Location record of the entry's underlying item.
    /// </summary>
    public long RelativeOffset
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            return itemToken.ItemHandler.Item.Location.Offset;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    public long HeaderSize
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            return itemToken.ItemHandler.Item.Location.HeaderSize;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    /// <summary>
    /// The read overloads default to FileShare.Read and to FileSystemEvents.Empty with no user
    /// data. Each one ends in the four-argument overload below.
    /// </summary>
    public Stream OpenRead( string decryptionPassword )
    {
      return this.OpenRead( FileShare.Read, decryptionPassword );
    }

    public Stream OpenRead(FileShare share, string decryptionPassword)
    {
      return this.OpenRead( FileSystemEvents.Empty, null, share, decryptionPassword );
    }

    public Stream OpenRead(FileSystemEvents events, object userData, string decryptionPassword)
    {
      return this.OpenRead(events, userData, FileShare.Read, decryptionPassword);
    }

    public Stream OpenRead(FileSystemEvents events, object userData, FileShare share, string decryptionPassword)
    {
      if (events == null)
        throw new ArgumentNullException("events");

      // Only None and Read are accepted; write or delete sharing is refused before any session is
      // created.
      if ((share != FileShare.None) && (share != FileShare.Read))
        throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None or FileShare.Read for reading.", this);

      FileSystemEventsSession session = events.CreateSession(this, userData);
      session.CurrentItem = this;

      // The explicit password goes straight to the virtual DoOpenRead overload, bypassing the
      // override that supplies the handler's default password.
      return DoOpenRead(session, share, decryptionPassword, FileOptions.None);
    }

    /// <summary>
    /// Overloads without events use FileSystemEvents.Empty and null user data; those without a
    /// share argument use FileShare.None.
    /// </summary>
    public Stream OpenWrite(bool overwrite, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
    {
      return this.OpenWrite(overwrite, FileShare.None, compressionMethod, compressionLevel, encryptionPassword);
    }

    public Stream OpenWrite(CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
    {
      return this.OpenWrite(FileSystemEvents.Empty, null, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength);
    }

    public Stream OpenWrite(bool overwrite, FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
    {
      return this.OpenWrite(FileSystemEvents.Empty, null, overwrite, share, compressionMethod, compressionLevel, encryptionPassword);
    }

    public Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
    {
      return this.OpenWrite(events, userData, overwrite, FileShare.None, compressionMethod, compressionLevel, encryptionPassword);
    }

    /// <summary>
    /// Takes no overwrite flag and passes true itself with FileShare.None, so it can also replace
    /// an existing entry. It is the only public overload that lets the caller choose the encryption
    /// method and strength.
    /// </summary>
    public Stream OpenWrite(FileSystemEvents events, object userData, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
    {
      if (events == null)
        throw new ArgumentNullException("events");

      // This method can be used to create the ZippedFile which may not exist yet.

      if ((this.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        throw new ItemIsReadOnlyException(this);

      FileSystemEventsSession session = events.CreateSession(this, userData);
      session.CurrentItem = this;

      // The call passes no source hint and no output stream, with openPhysicalStreamOnly false.
      return DoOpenWrite(session, true, FileShare.None, null, false, null, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength);
    }

    public Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
    {
      if (events == null)
        throw new ArgumentNullException("events");

      // Any call with overwrite false is refused.
      if (overwrite != true)
        throw new FileSystemNotSupportedException(this);

      if ((this.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        throw new ItemIsReadOnlyException(this);

      // Writing is exclusive: any share mode other than None is refused.
      if (share != FileShare.None)
        throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None for writing.", this);

      FileSystemEventsSession session = events.CreateSession(this, userData);
      session.CurrentItem = this;

      return DoOpenWrite(session, overwrite, share, compressionMethod, compressionLevel, encryptionPassword);
    }

    /// <summary>
    /// The public constructor tests names against this set, taken from ZipHandler.
    /// </summary>
    protected override char[] InvalidChars
    {
      get { return ZipHandler.InvalidChars; }
    }

    /// <summary>
    /// Used when the handler already knows the entry. fullName is stored as given, without the
    /// trimming, checks and separator prefix of the public constructor, so callers must pass a
    /// normalized name. This constructor also performs no licence check and creates no session.
    /// </summary>
    internal ZippedFile(ZipHandler handler, string fullName)
    {
      if (handler == null)
        throw new ArgumentNullException("handler");

      if (fullName == null)
        throw new ArgumentNullException("fullName");

      // GetZipHandler here is paired with RemoveZipHandler in the finalizer.
      m_zipHandler = ZipHandler.GetZipHandler(handler);
      m_fullName = fullName;
    }

    /// <summary>
    /// Gives back the handler obtained in a constructor. The null test covers a public constructor
    /// that threw before GetZipHandler returned.
    /// </summary>
    ~ZippedFile()
    {
      if (m_zipHandler != null)
        ZipHandler.RemoveZipHandler(m_zipHandler);
    }

    protected override string DoName
    {
      get
      {
        try
        {
          // Derived from m_fullName alone, without looking the entry up in the archive.
          return StringCheck.ReplaceNull(Path.GetFileNameSimple(m_fullName));
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
      set
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            // The new full name is the parent's full name with value appended, so a rename keeps
            // the entry in its folder.
            string fullName = itemToken.ItemHandler.ParentFullName + value;
            itemToken.ItemHandler.RenameTo(fullName);
            // m_fullName is taken back from the handler rather than from the concatenation, so it
            // matches the name the handler actually stored.
            m_fullName = itemToken.ItemHandler.FullName;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    protected override string DoFullName
    {
      get
      {
        try
        {
          return m_fullName;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    protected override FileAttributes DoAttributes
    {
      get
      {
        // GetItem runs before AddReference and outside the try, so if it throws no reference has
        // been taken and there is nothing to release. Every member that calls GetItem follows this
        // same order.
        var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
        m_zipHandler.AddReference();

        try
        {
          return item.FileAttributes;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
        finally
        {
          m_zipHandler.ReleaseReference();
        }
      }
      set
      {
        var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
        m_zipHandler.AddReference();

        try
        {
          try
          {
            item.FileAttributes = value;
          }
          catch (Exception exception)
          {
            exception = PrepareException(exception);

            if (exception != null)
              throw exception;

            throw;
          }
        }
        finally
        {
          m_zipHandler.ReleaseReference();
        }
      }
    }

    /// <summary>
    /// Returns true unconditionally, so callers always treat a creation time as available.
    /// </summary>
    protected override bool DoHasCreationDateTime
    {
      get
      {
        return true;
      }
    }

    protected override DateTime DoCreationDateTime
    {
      get
      {
        var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
        m_zipHandler.AddReference();

        try
        {
          return item.CreationDateTime;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
        finally
        {
          m_zipHandler.ReleaseReference();
        }
      }
      set
      {
        var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
        m_zipHandler.AddReference();

        try
        {
          try
          {
            item.CreationDateTime = value;
          }
          catch (Exception exception)
          {
            exception = PrepareException(exception);

            if (exception != null)
              throw exception;

            throw;
          }
        }
        finally
        {
          m_zipHandler.ReleaseReference();
        }
      }
    }

    protected override DateTime DoLastWriteDateTime
    {
      get
      {
        var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
        m_zipHandler.AddReference();

        try
        {
          return item.LastModifiedDateTime;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
        finally
        {
          m_zipHandler.ReleaseReference();
        }
      }
      set
      {
        var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
        m_zipHandler.AddReference();

        try
        {
          try
          {
            // DateTime.MinValue is ignored: assigning it leaves the stored time unchanged and
            // raises no error.
            if( value != DateTime.MinValue )
              item.LastModifiedDateTime = value;
          }
          catch (Exception exception)
          {
            exception = PrepareException(exception);

            if (exception != null)
              throw exception;

            throw;
          }
        }
        finally
        {
          m_zipHandler.ReleaseReference();
        }
      }
    }

    /// <summary>
    /// Returns true unconditionally, as DoHasCreationDateTime does.
    /// </summary>
    protected override bool DoHasLastAccessDateTime
    {
      get
      {
        return true;
      }
    }

    protected override DateTime DoLastAccessDateTime
    {
      get
      {
        var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
        m_zipHandler.AddReference();

        try
        {
          return item.LastAccessDateTime;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
        finally
        {
          m_zipHandler.ReleaseReference();
        }
      }
      set
      {
        var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
        m_zipHandler.AddReference();

        try
        {
          try
          {
            item.LastAccessDateTime = value;
          }
          catch (Exception exception)
          {
            exception = PrepareException(exception);

            if (exception != null)
              throw exception;

            throw;
          }
        }
        finally
        {
          m_zipHandler.ReleaseReference();
        }
      }
    }

    protected override AbstractFolder DoParentFolder
    {
      get
      {
        try
        {
          string parentFullName = Xceed.Utils.Storage.StorageItemHandler.GetParentFullName(m_fullName);

          // A one-character parent name is taken as the archive root, which is represented by a
          // ZipArchive rather than a ZippedFolder.
          if (parentFullName.Length == 1)
            return new ZipArchive(m_zipHandler);

          return new ZippedFolder(m_zipHandler, parentFullName);
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    protected override AbstractFolder DoRootFolder
    {
      get
      {
        try
        {
          // A new ZipArchive object over the same handler is built on every call.
          return new ZipArchive(m_zipHandler);
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }
    }

    protected override bool DoExists
    {
      get
      {
        var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
        m_zipHandler.AddReference();

        try
        {
          // Read from the handler's item on each call, not cached.
          return item.Exists;
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
        finally
        {
          m_zipHandler.ReleaseReference();
        }
      }
    }

    protected override long DoSize
    {
      get
      {
        try
        {
          using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
          {
            // A missing entry throws ItemDoesNotExistException instead of reporting a size. That
            // exception also passes through PrepareException.
            if (this.Exists == false)
              throw new ItemDoesNotExistException(this);

            return itemToken.ItemHandler.UncompressedSize;
          }
        }
        catch (Exception exception)
        {
          exception = PrepareException(exception);

          if (exception != null)
            throw exception;

          throw;
        }
      }      
    }

    /// <summary>
    /// Generic read path: requires an existing entry and the same share modes as OpenRead, and
    /// supplies the handler's DefaultDecryptionPassword.
    /// </summary>
    protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share, FileOptions fileOptions)
    {
      if (this.Exists == false)
        throw new ItemDoesNotExistException(this);

      if ((share != FileShare.None) && (share != FileShare.Read))
        throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None or FileShare.Read for reading.", this);

      return this.DoOpenRead(session, share, m_zipHandler.DefaultDecryptionPassword, fileOptions);
    }

    protected virtual Stream DoOpenRead(FileSystemEventsSession session, FileShare share, string decryptionPassword, FileOptions fileOptions)
    {
      var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
      m_zipHandler.AddReference();

      try
      {
        // Besides the password, the handler's UseUnsafeCompressionMethodVersions setting is passed
        // to the item's OpenRead.
        return item.OpenRead(session, share, decryptionPassword, m_zipHandler.UseUnsafeCompressionMethodVersions);
      }
      catch (Exception exception)
      {
        exception = PrepareException(exception);

        if (exception != null)
          throw exception;

        throw;
      }
      finally
      {
        m_zipHandler.ReleaseReference();
      }
    }

    /// <summary>
    /// Generic overwrite path: forwards to the hint-aware interface method with no source hint, no
    /// output stream and openPhysicalStreamOnly false.
    /// </summary>
    protected override Stream DoOpenWrite( FileSystemEventsSession session, bool overwrite, FileShare share, FileOptions fileOptions )
    {
      return ((IFileOperationSourceHint)this).DoOpenWrite( session, overwrite, null, share, fileOptions, false, null );
    }

    /// <summary>
    /// Requires the entry to exist, overwrite true, no read-only attribute and FileShare.None. It
    /// then writes with the handler's default compression and encryption settings, whatever the
    /// entry used before. Because existence is checked first, the full DoOpenWrite sees an existing
    /// item and passes false as its create flag.
    /// </summary>
    Stream IFileOperationSourceHint.DoOpenWrite( FileSystemEventsSession session, bool overwrite, AbstractFile sourceFileHint, FileShare share, FileOptions fileOptions, bool openPhysicalStreamOnly, Stream outputStream )
    {
      if (this.Exists == false)
        throw new ItemDoesNotExistException(this);

      // fileOptions are ignored

      if (overwrite != true)
        throw new FileSystemNotSupportedException(this);

      if ((this.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        throw new ItemIsReadOnlyException(this);

      if (share != FileShare.None)
        throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None for writing.", this);

      // When a ZippedFile is opened for writing, the Stream is opened in exclusive mode.
      return this.DoOpenWrite( session,
                               overwrite,
                               share,
                               sourceFileHint,
                               openPhysicalStreamOnly,
                               outputStream,
                               m_zipHandler.DefaultCompressionMethod,
                               m_zipHandler.DefaultCompressionLevel,
                               m_zipHandler.DefaultEncryptionPassword,
                               m_zipHandler.DefaultEncryptionMethod,
                               m_zipHandler.DefaultEncryptionStrength );
    }

    /// <summary>
    /// Chain: this overload adds no hint and no output stream, the next adds
    /// EncryptionMethod.Compatible with strength 0, and the last one does the work.
    /// </summary>
    protected Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
    {
      return this.DoOpenWrite(session, overwrite, share, null, false, null,
                              compressionMethod, compressionLevel, encryptionPassword);
    }

    protected virtual Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share, AbstractFile sourceFileHint, bool openPhysicalStreamOnly, Stream outputStream,
                                         CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
    {
      // Callers that don't choose an encryption method get Compatible with strength 0.
      return this.DoOpenWrite( session,
                               overwrite,
                               share,
                               sourceFileHint,
                               openPhysicalStreamOnly,
                               outputStream,
                               compressionMethod,
                               compressionLevel,
                               encryptionPassword,
                               EncryptionMethod.Compatible,
                               0 );
    }

    /// <summary>
    /// The entry is written with the compression and encryption arguments given; the text settings
    /// come from the handler defaults.
    /// </summary>
    protected virtual Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share,
                                         AbstractFile sourceFileHint, bool openPhysicalStreamOnly, Stream outputStream,
                                         CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
    {
      var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
      m_zipHandler.AddReference();

      try
      {
        // The three handler settings are read while the reference is held, just before the item's
        // OpenWrite.
        var defaultTextEncoding = m_zipHandler.DefaultTextEncoding;
        var defaultUnicodeUsagePolicy = m_zipHandler.DefaultUnicodeUsagePolicy;
        var useUnsafeCompressionMethodVersions = m_zipHandler.UseUnsafeCompressionMethodVersions;

        // An entry that doesn't exist yet is created: the public OpenWrite overloads can create
        // the ZippedFile, as DoCreateWrite does.
        return item.OpenWrite(session, share, !item.Exists, sourceFileHint, openPhysicalStreamOnly, outputStream, compressionMethod,
                              compressionLevel,
                              encryptionPassword,
                              encryptionMethod,
                              encryptionStrength,
                              defaultTextEncoding,
                              defaultUnicodeUsagePolicy,
                              useUnsafeCompressionMethodVersions);
      }
      catch (Exception exception)
      {
        exception = PrepareException(exception);

        if (exception != null)
          throw exception;

        throw;
      }
      finally
      {
        m_zipHandler.ReleaseReference();
      }
    }

    /// <summary>
    /// Generic create path: forwards with no hint, no output stream and openPhysicalStreamOnly
    /// false.
    /// </summary>
    protected override Stream DoCreateWrite( FileSystemEventsSession session, FileShare share, FileOptions fileOptions )
    {
      return ((IFileOperationSourceHint)this).DoCreateWrite( session, null, share, fileOptions, false, null );
    }

    /// <summary>
    /// Opens a stream that creates the entry, passing true as the create flag. Compression method,
    /// level and password come from the item's Effective values, the same ones the CompressionLevel
    /// and CompressionMethod getters report for a new entry. Encryption method, strength and text
    /// settings come from the handler defaults.
    /// </summary>
    Stream IFileOperationSourceHint.DoCreateWrite(FileSystemEventsSession session, AbstractFile sourceFileHint, FileShare share, FileOptions fileOptions, bool openPhysicalStreamOnly, Stream outputStream)
    {
      // fileOptions are ignored

      // This method can be used to create the ZippedFile which does not exist yet.

      var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
      m_zipHandler.AddReference();

      try
      {
        CompressionMethod compressionMethod = item.EffectiveCompressionMethod;
        CompressionLevel compressionLevel = item.EffectiveCompressionLevel;
        string encryptionPassword = item.EffectiveEncryptionPassword;
        EncryptionMethod encryptionMethod = m_zipHandler.DefaultEncryptionMethod;
        int encryptionStrength = m_zipHandler.DefaultEncryptionStrength;
        TextEncoding textEncoding = m_zipHandler.DefaultTextEncoding;
        UnicodeUsagePolicy unicodeUsagePolicy = m_zipHandler.DefaultUnicodeUsagePolicy;
        bool useUnsafeCompressionMethodVersions = m_zipHandler.UseUnsafeCompressionMethodVersions;

        return item.OpenWrite(session, share, true, sourceFileHint, openPhysicalStreamOnly, outputStream,
                              compressionMethod,
                              compressionLevel,
                              encryptionPassword,
                              encryptionMethod,
                              encryptionStrength,
                              textEncoding,
                              unicodeUsagePolicy,
                              useUnsafeCompressionMethodVersions);
      }
      catch (Exception exception)
      {
        exception = PrepareException(exception);

        if (exception != null)
          throw exception;

        throw;
      }
      finally
      {
        m_zipHandler.ReleaseReference();
      }
    }

    /// <summary>
    /// Creates the entry without opening a stream. An existing entry raises
    /// ItemAlreadyExistsException, and a missing parent folder raises FileSystemInternalException.
    /// </summary>
    protected internal override void DoCreate(FileSystemEventsSession session)
    {
      try
      {
        using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
        {
          if (itemToken.ItemHandler.Exists == true)
            throw new ItemAlreadyExistsException(this);

          // ParentFolder builds a fresh ZipArchive or ZippedFolder object, so this check queries
          // the handler while the token is still held.
          if (this.ParentFolder.Exists != true)
          {
            throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this);
          }

          itemToken.ItemHandler.Create();
        }
      }
      catch (Exception exception)
      {
        exception = PrepareException(exception);

        if (exception != null)
          throw exception;

        throw;
      }
    }

    protected internal override void DoDelete(FileSystemEventsSession session)
    {
      try
      {
        using (ZipItemHandlerToken itemToken = m_zipHandler.GetItemToken(m_fullName))
        {
          // Deleting a missing entry throws ItemDoesNotExistException rather than doing nothing.
          if (itemToken.ItemHandler.Exists != true)
            throw new ItemDoesNotExistException(this);

          itemToken.ItemHandler.Delete();
        }
      }
      catch (Exception exception)
      {
        exception = PrepareException(exception);

        if (exception != null)
          throw exception;

        throw;
      }
    }

    protected override void DoRefresh(FileSystemEventsSession session)
    {
      try
      {
        // Refresh is called on the shared handler, not on this entry alone.
        m_zipHandler.Refresh(session);
      }
      catch (Exception exception)
      {
        exception = PrepareException(exception);

        if (exception != null)
          throw exception;

        throw;
      }
    }

    protected override void EnsureDateIsValid( DateTime value )
    {
      // Future dates are valid for zip archives.
    }

    public override bool IsSameAs(FileSystemItem target)
    {
      if (target == null)
        return false;

      ZippedFile file = target as ZippedFile;

      // Equal only for the same handler instance and an exact, case-sensitive match of full names.
      // Names differing only in letter case give false, and so does a ZippedFolder target.
      return (file != null) &&
             (m_zipHandler == file.m_zipHandler) && 
             (m_fullName == file.m_fullName);
    }

    /// <summary>
    /// Returns false for every path, including one that starts with a separator.
    /// </summary>
    protected override bool IsPathRooted(string path)
    {
      return false;
    }

    /// <summary>
    /// Copies only whether the source has creation and last-access times, not the times themselves.
    /// Errors here are not passed through PrepareException.
    /// </summary>
    protected override void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem)
    {
      var item = (ZipItemHandler)m_zipHandler.GetItem(m_fullName, false);
      m_zipHandler.AddReference();

      try
      {
        item.HasLastAccessDateTime = sourceItem.HasLastAccessDateTime;
        item.HasCreationDateTime = sourceItem.HasCreationDateTime;

        // All three conditions must hold: a non-empty default password, the Compatible method, and
        // a source write time. The source's write time is then set through
        // SetLastModifiedDateTimeCore and TouchFile is cleared; otherwise both are left alone.
        if( (m_zipHandler.DefaultEncryptionPassword.Length > 0) && (m_zipHandler.DefaultEncryptionMethod == EncryptionMethod.Compatible)
            && ( sourceItem.HasLastWriteDateTime ) )
        {
          item.SetLastModifiedDateTimeCore( sourceItem.LastWriteDateTime );
          item.TouchFile = false;
        }

      }
      finally
      {
        m_zipHandler.ReleaseReference();
      }
    }

    /// <summary>
    /// Fills the ref values from the item. The entry comment becomes extraMetadata only when the
    /// target is a ZippedFile or ZippedFolder, so for any other target extraMetadata keeps the
    /// caller's value.
    /// </summary>
    protected override void DoGetMetadata( FileSystemEventsSession session, FileSystemItem targetItem, ref DateTime? creationDateTime, ref DateTime? lastWriteDateTime, ref DateTime? lastAccessDateTime, ref FileAttributes? attributes, ref object extraMetadata )
    {
      ZipItemHandler item = (ZipItemHandler)m_zipHandler.GetItem( m_fullName, false );
      m_zipHandler.AddReference();

      try
      {
        try
        {
          string zippedFileItemComment = null;

          item.GetMetadata( ref creationDateTime, ref lastWriteDateTime, ref lastAccessDateTime, ref attributes, ref zippedFileItemComment );

          if( ( targetItem is ZippedFile ) || ( targetItem is ZippedFolder ) )
          {
            extraMetadata = zippedFileItemComment;
          }
        }
        catch( Exception exception )
        {
          exception = PrepareException( exception );

          if( exception != null )
            throw exception;

          throw;
        }
      }
      finally
      {
        m_zipHandler.ReleaseReference();
      }
    }

    /// <summary>
    /// Counterpart of DoGetMetadata. extraMetadata is used as the comment only when it comes from a
    /// zip source, and a non-string value becomes null through as. For other sources the comment
    /// passed to SetMetadata is null.
    /// </summary>
    protected override void DoSetMetadata( FileSystemEventsSession session, FileSystemItem sourceItem, DateTime? creationDateTime, DateTime? lastWriteDateTime, DateTime? lastAccessDateTime, FileAttributes? attributes, object extraMetadata )
    {
      ZipItemHandler item = (ZipItemHandler)m_zipHandler.GetItem( m_fullName, false );
      m_zipHandler.AddReference();

      try
      {
        try
        {
          string zippedFileItemComment = null;

          if( (sourceItem is ZippedFile) || (sourceItem is ZippedFolder) )
          {
            if( extraMetadata != null )
            {
              zippedFileItemComment = extraMetadata as string;
            }
          }

          item.SetMetadata( creationDateTime, lastWriteDateTime, lastAccessDateTime, attributes, zippedFileItemComment );
        }
        catch( Exception exception )
        {
          exception = PrepareException( exception );

          if( exception != null )
            throw exception;

          throw;
        }
      }
      finally
      {
        m_zipHandler.ReleaseReference();
      }
    }

    protected override void OnSessionCreatedDestination(FileSystemEventsSession session, FileSystemItem sourceItem)
    {
      // Forwards to the handler, which also receives the handler's default compression method.
      m_zipHandler.OnSessionCreatedDestination(session, sourceItem, this, m_zipHandler.DefaultCompressionMethod);
    }
    
    /// <summary>
    /// Each catch here follows one rule: a non-null result replaces the exception, while null
    /// rethrows the original with its stack trace. This overload names LastZipFile as the archive.
    /// </summary>
    private Exception PrepareException(Exception exception)
    {
      return ZipHandler.PrepareException(exception, this, m_zipHandler.LastZipFile);
    }

    /// <summary>
    /// Needed by the public constructor, which calls it before m_zipHandler is assigned.
    /// </summary>
    private Exception PrepareException(Exception exception, AbstractFile zipFile)
    {
      return ZipHandler.PrepareException(exception, this, zipFile);
    }

    /// <summary>
    /// The public constructor stores a name that begins with a separator and doesn't end with one.
    /// The internal constructor stores its argument as given, and the Name setter stores whatever
    /// the handler reports after a rename.
    /// </summary>
    private string m_fullName = string.Empty;

    /// <summary>
    /// Shared with the ZipArchive and ZippedFolder objects built in DoParentFolder and
    /// DoRootFolder. IsSameAs compares it by reference.
    /// </summary>
    private ZipHandler m_zipHandler;
  }
}
