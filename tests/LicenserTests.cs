using System;
using System.ComponentModel;
using Xceed.Utils.Licensing;
using Xceed.Validation;
using Xceed.Zip;
using Xunit;

// The test classes run one after another: CheckBoxViewer's painted bitmaps sit in one static cache that the grid tests share.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Xceed.Tests
{
  /// <summary>
  /// The licence state is static (Licenser.LicenseKey, LicenseGate), so classes that touch it share
  /// this collection and never run at the same time.
  /// </summary>
  [CollectionDefinition( "Licence", DisableParallelization = true )]
  public class LicenceCollection
  {
  }

  [Collection( "Licence" )]
  public class LicenserTests
  {
    /// <summary>
    /// Each key breaks one rule: missing, not a key, no signature, a bad version, bad or overlong
    /// base64, an unknown version, or another product.
    /// </summary>
    [Theory]
    [InlineData( null )]
    [InlineData( "" )]
    [InlineData( "not a key" )]
    [InlineData( "XceedZipNET-6.7" )]
    [InlineData( "XceedZipNET-6.x-AAAA" )]
    [InlineData( "XceedZipNET-6.7-@@@" )]
    [InlineData( "XceedZipNET-6.7-AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" )]
    [InlineData( "XceedZipNET-9.9-AAAA" )]
    [InlineData( "XceedGridNET-6.7-AAAA" )]
    [InlineData( "NoSuchProduct-6.7-AAAA" )]
    public void RefusesKeys( string key )
    {
      Assert.Null( ZipLicense.CreateLicense( key, typeof( Licenser ) ) );
      Assert.Null( ValidationLicense.CreateLicense( key, typeof( Licenser ) ) );
    }

    [Fact]
    public void RefusesRandomKeysAndWrongLicenser()
    {
      // The fixed seed gives the same 20 signatures on every run.
      Random random = new Random( 7 );
      byte[] signature = new byte[ 128 ];

      for( int i = 0; i < 20; i++ )
      {
        random.NextBytes( signature );
        Assert.Null( ZipLicense.CreateLicense( "XceedZipNET-6.7-" + Convert.ToBase64String( signature ), typeof( Licenser ) ) );
      }

      // The licenser type must be Licenser. Any other type is refused.
      Assert.Null( ZipLicense.CreateLicense( "XceedZipNET-6.7-AAAA", typeof( string ) ) );
    }

    [Fact]
    public void VerifyLicenseThrowsWithoutAcceptedKey()
    {
      try
      {
        Licenser.LicenseKey = "XceedZipNET-6.7-AAAA";
        Assert.Throws<LicenseException>( () => Licenser.VerifyLicense() );
        Assert.Throws<LicenseException>( () => Licenser.VerifyLicense( FeatureID.PPMd ) );

        LicenseGate.Open();
        Licenser.VerifyLicense();
        // A new key drops the licence accepted before it.
        Licenser.LicenseKey = null;
        Assert.Throws<LicenseException>( () => Licenser.VerifyLicense() );
      }
      finally
      {
        // The gate is reopened even if an assert fails, so later tests in the collection still run
        // licensed.
        LicenseGate.Open();
      }
    }
  }
}
