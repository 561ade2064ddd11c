using System.IO;
using System.Text;

namespace Xceed.Zip
{
  /// <summary>
  /// The Info-ZIP Unicode comment field (0x6375): version 1, the CRC-32 of the header's comment
  /// bytes, then the comment in UTF-8. Comments live in the central header only.
  /// </summary>
  internal class UTF8CommentExtraHeader : ExtraHeader
  {
    public const ushort ExtraSignature = 0x6375;

    public UTF8CommentExtraHeader()
      : base( ExtraSignature )
    {
    }

    public override void Read( ItemHeader header, byte[] data, int offset, int count, bool central )
    {
      if( ( count < 5 ) || ( data[ offset ] != 1 ) )
        return;

      if( UTF8FilenameExtraHeader.ReadCrc( data, offset + 1 ) == ItemHeader.Crc32Of( header.RawComment ) )
        header.FileComment = Encoding.UTF8.GetString( data, offset + 5, count - 5 );
    }

    public override void Write( ItemHeader header, BinaryWriter writer, bool central )
    {
      if( !central || header.FileComment.Length == 0 )
        return;

      writer.Write( ( byte )1 );
      writer.Write( ItemHeader.Crc32Of( header.RawComment ) );
      writer.Write( Encoding.UTF8.GetBytes( header.FileComment ) );
    }
  }
}
