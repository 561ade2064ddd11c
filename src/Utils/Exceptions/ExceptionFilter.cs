/*
 * Checks whether an exception belongs to a fixed set of types. The `is` tests also match
 * subclasses, so ArgumentNullException and ArgumentOutOfRangeException count as ArgumentException,
 * and a null exception gives false.
 */
using System;
using System.Security;

namespace Xceed.Utils.Exceptions
{
  class ExceptionFilter
  {
    //==============================================================
    public static bool IsPublicException( Exception exception )
    //--------------------------------------------------------------
    {
      return ( ( exception is System.ComponentModel.LicenseException ) ||
               ( exception is System.OutOfMemoryException ) ||
               ( exception is SecurityException ) ||
               ( exception is System.UnauthorizedAccessException ) ||
               ( exception is System.IO.PathTooLongException ) ||
               ( exception is ArgumentException ) ||
               ( exception is System.Reflection.TargetInvocationException ) );
    }
  }
}
