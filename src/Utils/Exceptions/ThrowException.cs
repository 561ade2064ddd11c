/*
 * Static helpers that build and throw standard argument and license exceptions; none of them
 * returns normally. The private constructor prevents instances from being created.
 */
using System;

namespace Xceed.Utils.Exceptions
{
  class ThrowException
  {
    //==============================================================
    private ThrowException()
    //--------------------------------------------------------------
    {
    }

    //==============================================================
    public static void ThrowArgumentException( string message, string paramName, Exception innerExcept )
    //--------------------------------------------------------------
    {
      throw new ArgumentException( message, paramName, innerExcept );
    }

    //==============================================================
    public static void ThrowArgumentOutOfRangeException( string paramName, object value, string message )
    //--------------------------------------------------------------
    {
      // The arguments follow the ArgumentOutOfRangeException constructor order of parameter name,
      // actual value and message, and value is exposed as ActualValue.
      throw new ArgumentOutOfRangeException( paramName, value, message );
    }

    //==============================================================
    public static void ThrowLicenseException( Type type, object instance, string message )
    //--------------------------------------------------------------
    {
      throw new System.ComponentModel.LicenseException( type, instance, message );
    }
  }
}
