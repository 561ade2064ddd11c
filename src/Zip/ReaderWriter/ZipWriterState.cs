namespace Xceed.Zip.ReaderWriter {
    /// <summary>
    /// Summary description for ZipWriterState.
    /// </summary>
    internal enum ZipWriterState {
        /// <summary>
        /// Prepare to write the local header for the first disk that contains the item.
        /// </summary>
        ACQUIRE_LOCAL_HEADER = 0,

        /// <summary>
        /// Write the local header for the first disk that contains the item.
        /// </summary>
        WRITE_LOCAL_HEADER,

        /// <summary>
        /// Write the item data.
        /// </summary>
        WRITE_DATA,

        /// <summary>
        /// Write the data descriptor.
        /// </summary>
        WRITE_DATA_DESCRIPTOR,

        /// <summary>
        /// Write all headers.
        /// </summary>
        WRITE_CENTRAL_DIRECTORY
    }
}
