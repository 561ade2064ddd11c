/*
 * Exception event data that adds a path string and a file-system type; neither ends up null, as
 * the setters reject or replace null.
 */
using System;

namespace Xceed.FileSystem
{
    public class PathExceptionEventArgs : ItemExceptionEventArgs
    {
        protected string PathInternal;
        protected Type FileSystemTypeInternal;

        public PathExceptionEventArgs()
        {
            this.PathInternal = string.Empty;
            // Goes through the setter, so the type starts as typeof(FileSystemItem) rather than
            // null.
            this.FileSystemType = null;
        }

        /// <summary>
        /// Gets or sets the current path of the related FileSystemItem.
        /// </summary>
        public string Path
        {
            get
            {
                return this.PathInternal;
            }
            set
            {
                if( value == null )
                    throw new ArgumentNullException();

                this.PathInternal = value;
            }
        }

        public Type FileSystemType
        {
            get
            {
                return this.FileSystemTypeInternal;
            }

            // Only code in the same assembly may set it; null falls back to FileSystemItem.
            internal set
            {
                if( value == null )
                    value = typeof( FileSystemItem );

                this.FileSystemTypeInternal = value;
            }
        }
    }
}
