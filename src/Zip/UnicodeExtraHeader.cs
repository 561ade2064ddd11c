using System.IO;
using System.Text;

namespace Xceed.Zip
{
  /// <summary>
  /// The Unicode field (0x554E): the name and the comment in UTF-16, whatever the code page of
  /// the header's own fields. Layout: name length and comment length in characters (2 bytes
  /// each), then the UTF-16LE name, then the UTF-16LE comment (central header only).
  /// </summary>
  internal class UnicodeExtraHeader : ExtraHeader
  {
    public const ushort ExtraSignature = 0x554E;

    public UnicodeExtraHeader()
      : base( ExtraSignature )
    {
    }

    public override void Read( ItemHeader header, byte[] data, int offset, int count, bool central )
    {
      if( count < 4 )
        return;

      int nameLength = ( data[ offset ] | ( data[ offset + 1 ] << 8 ) ) * 2;
      int commentLength = ( data[ offset + 2 ] | ( data[ offset + 3 ] << 8 ) ) * 2;

      if( 4 + nameLength + commentLength > count )
        return;

      if( nameLength > 0 )
        header.FullName = Encoding.Unicode.GetString( data, offset + 4, nameLength );

      if( commentLength > 0 )
        header.FileComment = Encoding.Unicode.GetString( data, offset + 4 + nameLength, commentLength );
    }

    public override void Write( ItemHeader header, BinaryWriter writer, bool central )
    {
      string name = header.ZipName;
      string comment = central ? header.FileComment : string.Empty;

      writer.Write( checked( ( ushort )name.Length ) );
      writer.Write( checked( ( ushort )comment.Length ) );
      writer.Write( Encoding.Unicode.GetBytes( name ) );
      writer.Write( Encoding.Unicode.GetBytes( comment ) );
    }
  }
}
