using System.IO;

namespace Xceed.Zip
{
  /// <summary>
  /// The WinZip AES field (0x9901): vendor version (1 = AE-1 with a CRC, 2 = AE-2 without), the
  /// vendor id "AE", the strength (1, 2 or 3 for 128, 192 or 256 bits) and the real compression
  /// method, since the header's method field holds 99.
  /// </summary>
  internal class AesExtraHeader : ExtraHeader
  {
    public const ushort ExtraSignature = 0x9901;

    public AesExtraHeader()
      : base( ExtraSignature )
    {
    }

    public override void Read( ItemHeader header, byte[] data, int offset, int count, bool central )
    {
      if( count < 7 )
        return;

      header.Encrypted = true;
      header.EncryptionMethod = EncryptionMethod.WinZipAes;
      header.EncryptionStrength = 64 + 64 * data[ offset + 4 ];
      header.CompressionMethod = ( ZipCompressionMethod )( data[ offset + 5 ] | ( data[ offset + 6 ] << 8 ) );
    }

    public override void Write( ItemHeader header, BinaryWriter writer, bool central )
    {
      if( !header.Encrypted || header.EncryptionMethod != EncryptionMethod.WinZipAes )
        return;

      // AE-2 stores no CRC; an entry that still has one is AE-1.
      writer.Write( ( ushort )( ( header.Crc32 == 0 ) ? 2 : 1 ) );
      writer.Write( ( byte )'A' );
      writer.Write( ( byte )'E' );
      writer.Write( ( byte )( ( header.EncryptionStrength - 64 ) / 64 ) );
      writer.Write( ( ushort )header.CompressionMethod );
    }
  }
}
