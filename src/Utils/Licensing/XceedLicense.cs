using System;
using System.Security.Cryptography;
using System.Text;

namespace Xceed.Utils.Licensing
{
  /// <summary>
  /// A product licence read from a key of the form "Product-Major.Minor-Signature": the product is
  /// a LicenseProduct name, the version is the licensed version, and the signature is the base64
  /// RSA-SHA256 signature of "Product-Major.Minor" made by the key issuer, checked here with its
  /// public key. A refused key leaves LicenseKey null.
  /// </summary>
  internal abstract class XceedLicense
  {
    private const string IssuerModulus = "8wwuIM0+J/0oM6qYA0pqo3S3Fn5Gnd3iUnVvYKzfWpB/XCoPEYYuFdH3tVBlfZTQit0JlW3ikMbxfi5c0v7P8VT7IrI8QN7LanZxgqz14W3un7y6G54CuQu71sA1/RkAt9kiMstldag710Hvebe4SNnqAqS+Vf5siElEXUHefbM=";

    private string m_licenseKey; // = null

    protected abstract ProductVersion[] AllowedVersions { get; }

    protected abstract Type LicenseeType { get; }

    internal string LicenseKey
    {
      get
      {
        return m_licenseKey;
      }
    }

    internal void Initialize( string licenseKey, Type licenserType )
    {
      // Cleared first, so a refused key replaces any earlier accepted key with null. The error
      // code itself is not kept.
      m_licenseKey = null;

      if( this.Check( licenseKey, licenserType ) == LicenseErrorCode.None )
        m_licenseKey = licenseKey;
    }

    private LicenseErrorCode Check( string licenseKey, Type licenserType )
    {
      if( ( licenseKey == null ) || ( licenseKey.Trim().Length == 0 ) )
        return LicenseErrorCode.EmptyKey;

      // The type must be exactly LicenseeType; a derived type is refused.
      if( licenserType != this.LicenseeType )
        return LicenseErrorCode.WrongLicensee;

      // At most three parts are taken, so any further dashes stay in the signature, where base64
      // decoding then refuses them.
      string[] parts = licenseKey.Trim().Split( new char[] { '-' }, 3 );
      LicenseProduct product;

      // The product must match a LicenseProduct name exactly, case included.
      if( ( parts.Length != 3 )
        || ( !Enum.IsDefined( typeof( LicenseProduct ), parts[ 0 ] ) )
        || ( !VersionNumber.TryParse( parts[ 1 ] ) ) )
        return LicenseErrorCode.MalformedKey;

      product = ( LicenseProduct )Enum.Parse( typeof( LicenseProduct ), parts[ 0 ] );
      VersionNumber version = new VersionNumber( parts[ 1 ] );
      bool productFound = false;
      bool versionFound = false;

      // Several entries may name the same product; the version must fall within any one of them,
      // both bounds included. For example, a range of 2.0 to 3.1 accepts 3.1 but refuses 3.2.
      foreach( ProductVersion allowed in this.AllowedVersions )
      {
        if( allowed.Product != product )
          continue;

        productFound = true;

        if( ( version.CompareTo( allowed.MinVersion ) >= 0 ) && ( version.CompareTo( allowed.Version ) <= 0 ) )
          versionFound = true;
      }

      // A known product whose version lies outside every range gives WrongVersion, not
      // WrongProduct.
      if( !productFound )
        return LicenseErrorCode.WrongProduct;

      if( !versionFound )
        return LicenseErrorCode.WrongVersion;

      byte[] signature;

      try
      {
        signature = Convert.FromBase64String( parts[ 2 ] );
      }
      catch( FormatException )
      {
        return LicenseErrorCode.MalformedKey;
      }

      // The signed text is rebuilt from the trimmed parts, so spaces around the key do not change
      // the result.
      byte[] signedData = Encoding.UTF8.GetBytes( parts[ 0 ] + "-" + parts[ 1 ] );

      using( RSA rsa = RSA.Create() )
      {
        RSAParameters issuer = new RSAParameters();
        issuer.Modulus = Convert.FromBase64String( IssuerModulus );
        issuer.Exponent = new byte[] { 1, 0, 1 };
        rsa.ImportParameters( issuer );

        if( !rsa.VerifyData( signedData, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1 ) )
          return LicenseErrorCode.InvalidSignature;
      }

      return LicenseErrorCode.None;
    }

    internal class ProductVersion
    {
      public ProductVersion( LicenseProduct product, VersionNumber version, VersionNumber minVersion )
      {
        this.Product = product;
        this.Version = version;
        this.MinVersion = minVersion;
      }

      public readonly LicenseProduct Product;
      public readonly VersionNumber Version;
      public readonly VersionNumber MinVersion;
    }
  }
}
