using System;
using Xceed.Utils.Exceptions;
using Xceed.Utils.Licensing;
using Xceed.Zip;

namespace Xceed
{
  /// <summary>
  /// Holds the licence key that a program sets before it creates file-system or zip items, and
  /// checks it for those items.
  /// </summary>
  public static class Licenser
  {
    private static string m_licenseKey; // = null
    private static XceedLicense m_license; // = null

    public static string LicenseKey
    {
      get
      {
        return m_licenseKey;
      }
      set
      {
        m_licenseKey = value;
        m_license = null;
      }
    }

    internal static void VerifyLicense()
    {
      XceedLicense license = m_license;

      if( license == null )
      {
        license = ZipLicense.CreateLicense( m_licenseKey, typeof( Licenser ) );
        m_license = license;
      }

      if( license == null )
      {
        ThrowException.ThrowLicenseException( typeof( Licenser ), null,
          "A valid license key must be assigned to the Xceed.Licenser.LicenseKey property before this component is used." );
      }
    }

    /// <summary>
    /// A licence of the product covers all its features.
    /// </summary>
    internal static void VerifyLicense( FeatureID feature )
    {
      Licenser.VerifyLicense();
    }
  }
}
