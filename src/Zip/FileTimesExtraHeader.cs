using System;
using System.IO;

namespace Xceed.Zip
{
  /// <summary>
  /// The NTFS field (0x000A): 4 reserved bytes, then attribute 1 of 24 bytes holding the last
  /// write, last access and creation times as FILETIMEs.
  /// </summary>
  internal class FileTimesExtraHeader : ExtraHeader
  {
    public const ushort ExtraSignature = 0x000A;

    public FileTimesExtraHeader()
      : base( ExtraSignature )
    {
    }

    public override void Read( ItemHeader header, byte[] data, int offset, int count, bool central )
    {
      int end = offset + count;

      // Skips the 4 reserved bytes.
      offset += 4;

      // Each attribute is a 2-byte tag and a 2-byte size followed by that many bytes. Any tag
      // other than 1 is skipped by its size.
      while( offset + 4 <= end )
      {
        int tag = data[ offset ] | ( data[ offset + 1 ] << 8 );
        int size = data[ offset + 2 ] | ( data[ offset + 3 ] << 8 );

        offset += 4;

        // A tag 1 attribute shorter than 24 bytes, or one that runs past the field, is skipped.
        if( ( tag == 1 ) && ( size >= 24 ) && ( offset + 24 <= end ) )
        {
          header.LastModifiedDateTime = DateTime.FromFileTime( BitConverter.ToInt64( data, offset ) );
          header.LastAccessedDateTime = DateTime.FromFileTime( BitConverter.ToInt64( data, offset + 8 ) );
          header.CreationDateTime = DateTime.FromFileTime( BitConverter.ToInt64( data, offset + 16 ) );
          header.HasLastAccessDateTime = true;
          header.HasCreationDateTime = true;
        }

        offset += size;
      }
    }

    public override void Write( ItemHeader header, BinaryWriter writer, bool central )
    {
      DateTime modified = header.LastModifiedDateTime;

      writer.Write( ( uint )0 );
      writer.Write( ( ushort )1 );
      writer.Write( ( ushort )24 );
      writer.Write( ToFileTime( modified ) );
      // A missing access or creation time is written as the last write time, so the attribute is
      // always a full 24 bytes.
      writer.Write( ToFileTime( header.HasLastAccessDateTime ? header.LastAccessedDateTime : modified ) );
      writer.Write( ToFileTime( header.HasCreationDateTime ? header.CreationDateTime : modified ) );
    }

    private static long ToFileTime( DateTime value )
    {
      // ToFileTime throws for times before 1601 UTC, and a time early in 1601 can fall before that
      // once converted. Such dates are written as 0.
      return ( value.Year < 1602 ) ? 0 : value.ToFileTime();
    }
  }
}
