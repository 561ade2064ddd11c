using System;
using System.Globalization;
using Xceed.Utils;
using Xunit;

namespace Xceed.Tests
{
  public class XceedConvertTests
  {
    [Fact]
    public void ConvertsToNullableTargetAndKeepsNull()
    {
      // A string converts to the underlying type of a nullable target, and null stays null.
      Assert.Equal( 42, XceedConvert.ChangeType( "42", typeof( int? ), CultureInfo.InvariantCulture ) );
      Assert.Null( XceedConvert.ChangeType( null, typeof( int? ) ) );
      Assert.Equal( 1.5, XceedConvert.ChangeType( "1.5", typeof( double ), CultureInfo.InvariantCulture ) );
    }
  }
}
