/*
 * Writes item data either from a Stream, with an optional buffer size or buffer slice and an Int64
 * result, or from a byte array slice with no result. ZipItemDataProvider receives a local header,
 * ref user data and such a writer, and returns a Boolean.
 */
using System;
using System.IO;
namespace Xceed.Zip.ReaderWriter {
    public interface IMultiThreadWriteItemData {
        #region Methods

        #region WriteItemData

        Int64 WriteItemData( Stream itemData );
        Int64 WriteItemData( Stream itemData, Int32 bufferSize );
        Int64 WriteItemData( Stream itemData, Byte[] buffer );
        Int64 WriteItemData( Stream itemData, Byte[] buffer, Int32 offset, Int32 count );

        void WriteItemData( Byte[] itemData );

        void WriteItemData( Byte[] buffer, Int32 offset, Int32 count );
        #endregion

        #endregion

    }

    public delegate Boolean ZipItemDataProvider( ZipItemLocalHeader zipItemLocalHeader, ref Object userData, IMultiThreadWriteItemData multiThreadWriteItemData );
}
