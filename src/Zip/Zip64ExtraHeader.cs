using System.IO;

namespace Xceed.Zip
{
  /// <summary>
  /// The Zip64 extended information field (0x0001). The local header holds both sizes; the central
  /// header holds, in order, only the values whose fixed field is saturated.
  /// </summary>
  internal class Zip64ExtraHeader : ExtraHeader
  {
    public const ushort ExtraSignature = 0x0001;

    public Zip64ExtraHeader()
      : base( ExtraSignature )
    {
    }

    public override void Read( ItemHeader header, byte[] data, int offset, int count, bool central )
    {
      BinaryReader reader = new BinaryReader( new MemoryStream( data, offset, count ) );
      // A local header holds both sizes as soon as one of them is saturated.
      bool local = !central && ( ( header.UncompressedSizeUnsigned == 0xFFFFFFFF ) || ( header.CompressedSizeUnsigned == 0xFFFFFFFF ) );

      if( ( local || header.UncompressedSizeUnsigned == 0xFFFFFFFF ) && ( count >= 8 ) )
      {
        header.UncompressedSizeUnsigned = reader.ReadUInt64();
        count -= 8;
      }

      if( ( local || header.CompressedSizeUnsigned == 0xFFFFFFFF ) && ( count >= 8 ) )
      {
        header.CompressedSizeUnsigned = reader.ReadUInt64();
        count -= 8;
      }

      if( central && ( header.LocalHeaderOffsetUnsigned == 0xFFFFFFFF ) && ( count >= 8 ) )
      {
        header.LocalHeaderOffsetUnsigned = reader.ReadUInt64();
        count -= 8;
      }

      if( central && ( header.LocalHeaderDisk == 0xFFFF ) && ( count >= 4 ) )
        header.LocalHeaderDisk = reader.ReadUInt32();

      header.HasZip64ExtraHeader = true;
    }

    public override void Write( ItemHeader header, BinaryWriter writer, bool central )
    {
      if( !central || header.UncompressedSizeUnsigned >= 0xFFFFFFFF )
        writer.Write( header.UncompressedSizeUnsigned );

      if( !central || header.CompressedSizeUnsigned >= 0xFFFFFFFF )
        writer.Write( header.CompressedSizeUnsigned );

      if( central && header.LocalHeaderOffsetUnsigned >= 0xFFFFFFFF )
        writer.Write( header.LocalHeaderOffsetUnsigned );

      if( central && header.LocalHeaderDisk >= 0xFFFF )
        writer.Write( header.LocalHeaderDisk );
    }
  }
}
