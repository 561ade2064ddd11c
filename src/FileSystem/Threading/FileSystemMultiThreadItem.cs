/*
 * Abstract base for one source-to-target item pair handled by a multi-threaded worker, routing
 * progress, completion and errors to a shared FileSystemEventsSession. Setup asks the session for
 * byte-progress event data and reports the new item. Complete reports the item as done.
 * OnException first rolls back the bytes counted for the item, then lets the session choose the
 * action. Subclasses supply the work in Process and the output stream in OpenPhysicalDestination.
 */
using System;
using System.IO;

namespace Xceed.FileSystem.Threading
{
    internal abstract class FileSystemMultiThreadItem : IMultiThreadItem
    {
        protected FileSystemEventsSession SessionInternal;
        protected ItemPair ItemPairInternal;
        protected Boolean ReplaceExistingFilesInternal;
        protected Exception ExceptionInternal;
        /// <summary>
        /// Volatile so a value written on one thread is seen by other threads without locks.
        /// </summary>
        protected volatile bool AbortedInternal;
        /// <summary>
        /// Filled by Setup and may be null if the session gives none; OnException uses it to undo
        /// counted bytes.
        /// </summary>
        protected ByteProgressionEventArgs ByteProgressionEventArgsInternal;

        public abstract bool CanBeProcessed();
        public abstract void Process( out Exception exception );
        public abstract void ProcessEnded( Exception exception );
        public abstract Stream OpenPhysicalDestination();

        public FileSystemMultiThreadItem( FileSystemEventsSession session, ItemPair itemPair, bool replaceExistingFiles )
        {
            this.SessionInternal = session;
            this.ItemPairInternal = itemPair;
            this.ReplaceExistingFilesInternal = replaceExistingFiles;
        }

        public String DisplayName
        {
            get
            {
                return ( this.ItemPairInternal.target.Name );
            }
        }

        public String SourceName
        {
            get
            {
                return ( this.ItemPairInternal.current.Name );
            }
        }

        public String DestinationName
        {
            get
            {
                return ( this.ItemPairInternal.target.Name );
            }
        }

        public Exception Exception
        {
            get
            {
                return ( this.ExceptionInternal );
            }
            set
            {
                this.ExceptionInternal = value;
            }
        }

        public bool Aborted
        {
            get
            {
                return ( this.AbortedInternal );
            }
            set
            {
                this.AbortedInternal = value;
            }
        }

        public virtual void Setup( Stream outputStream )
        {
            // Tells the session whether the source is a file (an AbstractFile) or another kind of
            // item.
            bool isSourceFile = ( this.ItemPairInternal.current is AbstractFile );

            this.ByteProgressionEventArgsInternal = this.SessionInternal.CreateByteProgressionEventArgs();

            ProgressionInfo currentFileBytes = null;

            // The session may return no event data, in which case no per-file counter is passed
            // on.
            if( this.ByteProgressionEventArgsInternal != null )
            {
                currentFileBytes = this.ByteProgressionEventArgsInternal.CurrentFileBytes;
            }

            this.SessionInternal.OnProcessingNewItem( this.ItemPairInternal.current, this.ItemPairInternal.target, isSourceFile, this.ByteProgressionEventArgsInternal, currentFileBytes );
        }

        public virtual void Complete( bool success, Exception exception )
        {
            this.SessionInternal.OnItemCompleted( this.ItemPairInternal.current, this.ItemPairInternal.target );
        }

        public virtual MultiThreadExceptionAction OnException( Exception exception )
        {
            MultiThreadExceptionAction action = MultiThreadExceptionAction.Abort;

            if( this.SessionInternal != null )
            {
                // Bytes already counted for this item are withdrawn before the error is reported,
                // so totals leave out a failed transfer.
                if( this.ByteProgressionEventArgsInternal != null )
                    this.SessionInternal.OnUndoBytesProcessed( this.ByteProgressionEventArgsInternal );

                ItemExceptionAction exceptionAction = this.SessionInternal.OnException( exception, this.ItemPairInternal.current, this.ItemPairInternal.target );

                // The cast keeps the underlying number, so each ItemExceptionAction member maps to
                // the MultiThreadExceptionAction with the same value; with no session the result
                // stays Abort.
                action = ( MultiThreadExceptionAction )exceptionAction;
            }

            return action;
        }

        public virtual void Reset()
        {
            this.Exception = null;
        }
    }
}
