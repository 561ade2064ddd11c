/*
 * Wraps Convert.ChangeType so that a Nullable<T> target type is converted as its underlying T, and
 * uses the current thread's culture when no format provider is given.
 */
using System;
using System.Threading;

namespace Xceed.Utils
{
  internal class XceedConvert
  {
    public static object ChangeType( object value, Type type )
    {
      return ChangeType( value, type, Thread.CurrentThread.CurrentCulture );
    }

    public static object ChangeType( object value, Type type, IFormatProvider provider )
    {
      Type nullableUnderlyingType = ( type == null ) ? null : Nullable.GetUnderlyingType( type );
      if( nullableUnderlyingType != null )
      {
        // For int? and the string "5" this returns a boxed int 5, while a null value returns null.
        if( value == null )
          return null;
        return Convert.ChangeType( value, nullableUnderlyingType, provider );
      }
      return Convert.ChangeType( value, type, provider );
    }
  }
}
