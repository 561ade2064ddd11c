/*
 * Builds licenses for the validation product: CreateLicense initializes an instance from a key and
 * a licenser type, and the overrides give the base class the accepted product versions and the
 * licenser type.
 */
using System;
using Xceed.Utils.Licensing;

namespace Xceed.Validation
{
  internal class ValidationLicense : XceedLicense
  {
    static public XceedLicense CreateLicense( string licenseKey, Type licenserType )
    {
      XceedLicense license = new ValidationLicense();
      license.Initialize( licenseKey, licenserType );

      // A null or empty key after Initialize means there is no license, so callers get null
      // instead of an instance.
      if( license.LicenseKey == null || license.LicenseKey.Length == 0 )
        return null;

      return license;
    }

#region Private Constructor

    /// <summary>
    /// Private, so instances come only through CreateLicense.
    /// </summary>
    private ValidationLicense()
    {
    }
    
#endregion // Private Constructor

    protected override XceedLicense.ProductVersion[] AllowedVersions
    {
      get
      {
        VersionNumber inputValidatorVersion = new VersionNumber( "1.3" );
        return new ProductVersion[] {
          new ProductVersion( Xceed.Utils.Licensing.LicenseProduct.XceedInputValidatorNET, inputValidatorVersion, inputValidatorVersion ),
          new ProductVersion( Xceed.Utils.Licensing.LicenseProduct.XceedGridNET, new VersionNumber( 4, 2 ), new VersionNumber( 4, 2 ) ) };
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
