using System;
using Xceed.Compression;
using Xunit;

namespace Xceed.Tests
{
  public class DeriveBytesRfc2898Tests
  {
    // RFC 6070, PBKDF2-HMAC-SHA1 test vectors (the class refuses fewer than 10 iterations).
    [Theory]
    [InlineData( "password", "salt", 4096, "4b007901b765489abead49d926f721d065a429c1" )]
    [InlineData( "passwordPASSWORDpassword", "saltSALTsaltSALTsaltSALTsaltSALTsalt", 4096, "3d2eec4fe41c849b80c8d83662c0e44a8b291a964cf2f07038" )]
    public void GivesRfc6070Vectors( string password, string salt, int iterations, string expected )
    {
      DeriveBytesRfc2898 derive = new DeriveBytesRfc2898( password, System.Text.Encoding.ASCII.GetBytes( salt ), iterations );
      byte[] key = derive.GetBytes( expected.Length / 2 );
      Assert.Equal( expected, BitConverter.ToString( key ).Replace( "-", "" ).ToLowerInvariant() );
    }
  }
}
