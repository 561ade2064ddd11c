/*
 * Exposes a ZipHeaderBinaryWriterCache and a TransientDataCache, both read-only.
 */
namespace Xceed.Zip
{
  internal interface IZipHeaderManager
  {
    ZipHeaderBinaryWriterCache ZipHeaderBinaryWriterCache { get; }
    TransientDataCache TransientDataCache { get; }
  }
}
