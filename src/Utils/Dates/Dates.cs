using System;

namespace Xceed.Utils.Dates
{
  /// <summary>
  /// Conversions between DateTime and the MS-DOS date and time fields of zip headers. DOS dates
  /// cover 1980 to 2107 with a two-second resolution; dates outside that range are clamped.
  /// </summary>
  internal static class Dates
  {
    public static void ToDosDateTime( DateTime dateTime, out ushort time, out ushort date )
    {
      if( dateTime.Kind == DateTimeKind.Utc )
        dateTime = dateTime.ToLocalTime();

      if( dateTime.Year < 1980 )
        dateTime = new DateTime( 1980, 1, 1 );
      else if( dateTime.Year > 2107 )
        dateTime = new DateTime( 2107, 12, 31, 23, 59, 58 );

      time = ( ushort )( ( dateTime.Hour << 11 ) | ( dateTime.Minute << 5 ) | ( dateTime.Second / 2 ) );
      date = ( ushort )( ( ( dateTime.Year - 1980 ) << 9 ) | ( dateTime.Month << 5 ) | dateTime.Day );
    }

    public static DateTime FromDosDateTime( ushort time, ushort date )
    {
      int year = 1980 + ( date >> 9 );
      int month = Math.Min( Math.Max( ( date >> 5 ) & 0x0F, 1 ), 12 );
      int day = Math.Min( Math.Max( date & 0x1F, 1 ), DateTime.DaysInMonth( year, month ) );

      return new DateTime( year, month, day,
        Math.Min( time >> 11, 23 ), Math.Min( ( time >> 5 ) & 0x3F, 59 ), Math.Min( ( time & 0x1F ) * 2, 59 ),
        DateTimeKind.Local );
    }
  }
}
