/*
 * Nine reader states, from IDLE at 0 to READING_DATA at 8. The header states run from the end
 * header, through the Zip64 locator and Zip64 end header, to the central header, descriptor and
 * local header.
 */
namespace Xceed.Zip.ReaderWriter {
    internal enum ZipReaderState {
        IDLE = 0,
        READ_ENDHEADER,                 // 1
        READ_ZIP64_ENDHEADER_LOCATOR,   // 2
        READ_ZIP64_ENDHEADER,           // 3
        READ_CENTRAL_HEADER,            // 4
        READ_DATA_DESCRIPTOR,           // 5
        READ_LOCAL_HEADER,              // 6
        INTIALIZE_ZIP_READER,           // 7
        READING_DATA                    // 8
    }
}
