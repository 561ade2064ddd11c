using System;
using System.IO;

namespace Xceed.Zip
{
  /// <summary>
  /// The extended timestamp field (0x5455): a flags byte (bit 0 last write, bit 1 last access,
  /// bit 2 creation) then those times as 32-bit Unix times. The central header carries only the
  /// last write time.
  /// </summary>
  internal class ExtendedTimeStampExtraHeader : ExtraHeader
  {
    public const ushort ExtraSignature = 0x5455;

    public ExtendedTimeStampExtraHeader()
      : base( ExtraSignature )
    {
    }

    public override void Read( ItemHeader header, byte[] data, int offset, int count, bool central )
    {
      if( count < 1 )
        return;

      int flags = data[ offset ];
      int position = offset + 1;
      int end = offset + count;

      // Each time is read only when its flag is set and 4 bytes remain. For example, flags 7 with
      // count 5 gives end = offset + 5, so only the last write time fits.
      if( ( ( flags & 1 ) != 0 ) && ( position + 4 <= end ) )
      {
        header.LastModifiedDateTime = FromUnixTime( data, position );
        position += 4;
      }

      if( ( ( flags & 2 ) != 0 ) && ( position + 4 <= end ) )
      {
        header.LastAccessedDateTime = FromUnixTime( data, position );
        header.HasLastAccessDateTime = true;
        position += 4;
      }

      // The creation time is the last time, so the position is not advanced.
      if( ( ( flags & 4 ) != 0 ) && ( position + 4 <= end ) )
      {
        header.CreationDateTime = FromUnixTime( data, position );
        header.HasCreationDateTime = true;
      }
    }

    public override void Write( ItemHeader header, BinaryWriter writer, bool central )
    {
      // Bit 0 is always set because the last write time is always written.
      byte flags = 1;

      if( header.HasLastAccessDateTime )
        flags |= 2;

      if( header.HasCreationDateTime )
        flags |= 4;

      writer.Write( flags );
      writer.Write( ToUnixTime( header.LastModifiedDateTime ) );

      // The central record keeps the full flags but holds only the last write time. Read's length
      // checks stop after it.
      if( central )
        return;

      if( header.HasLastAccessDateTime )
        writer.Write( ToUnixTime( header.LastAccessedDateTime ) );

      if( header.HasCreationDateTime )
        writer.Write( ToUnixTime( header.CreationDateTime ) );
    }

    private static DateTime FromUnixTime( byte[] data, int offset )
    {
      // The value is read as signed seconds since 1970 UTC and returned in local time.
      return DateTimeOffset.FromUnixTimeSeconds( BitConverter.ToInt32( data, offset ) ).LocalDateTime;
    }

    private static int ToUnixTime( DateTime value )
    {
      long seconds = new DateTimeOffset( value.ToUniversalTime() ).ToUnixTimeSeconds();

      // Times outside the 32-bit range are clamped to its ends rather than wrapped.
      return ( int )Math.Min( Math.Max( seconds, int.MinValue ), int.MaxValue );
    }
  }
}
