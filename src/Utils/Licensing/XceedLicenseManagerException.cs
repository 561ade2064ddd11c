/*
 * Reports errors reading the license key and derives from ApplicationException. The parameterless
 * form uses a fixed message, and the error-code form uses the code's string form as its message.
 */
using System;

namespace Xceed.Utils.Licensing
{
  class XceedLicenseManagerException : ApplicationException
  {
    public XceedLicenseManagerException()
      : base( "Error reading the license key" )
    {
    }
    public XceedLicenseManagerException( string message )
      : base(message)
    {
    }
    public XceedLicenseManagerException( string message, Exception inner )
      : base( message, inner )
    {
    }
    public XceedLicenseManagerException( LicenseErrorCode errorCode )
      : base( errorCode.ToString() )
    {

    }
  }
}
