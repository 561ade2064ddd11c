/*
 * Six kinds of header signature, from LocalHeader at 0 to EndHeader at 5.
 */
namespace Xceed.Zip.ReaderWriter {
    internal enum ZipSignatureType {
        LocalHeader = 0,
        DataDescriptor,
        CentralHeader,
        Zip64EndHeader,
        Zip64EndHeaderLocator,
        EndHeader
    }
}
