/*
 * Builds a zip license object from a key string. It gives the base licensing class the products
 * and version bounds the key may cover, and the licenser type it reports.
 */
using System;

using Xceed.Utils.Licensing;

namespace Xceed.Zip
{
  internal class ZipLicense : XceedLicense
  {
    public static XceedLicense CreateLicense( string licenseKey, Type licenserType )
    {
      XceedLicense license = new ZipLicense();
      license.Initialize( licenseKey, licenserType );

      // A null or empty key after initialization makes the factory return null rather than throw,
      // so callers must check the result for null.
      if( ( license.LicenseKey == null ) || ( license.LicenseKey.Length == 0 ) )
        return null;

      return license;
    }

    /// <summary>
    /// Private so instances come only from CreateLicense, which always initializes them before
    /// returning.
    /// </summary>
    private ZipLicense()
    {
    }

    protected override XceedLicense.ProductVersion[] AllowedVersions
    {
      get
      {
        return new XceedLicense.ProductVersion[]
          {
            new XceedLicense.ProductVersion( LicenseProduct.XceedZipNETSfx, new VersionNumber( "6.7" ), new VersionNumber( _XceedVersionInfo.DMSMinVersion ) ),
            new XceedLicense.ProductVersion( LicenseProduct.XceedZipNET, new VersionNumber( "6.7" ), new VersionNumber( _XceedVersionInfo.DMSMinVersion ) ),
            new XceedLicense.ProductVersion( LicenseProduct.XceedFtpNET, new VersionNumber( "6.7" ), new VersionNumber( _XceedVersionInfo.DMSMinVersion ) )
          };
      }
    }

    protected override Type LicenseeType
    {
      get
      {
        return typeof( Licenser );
      }
    }
  }
}
