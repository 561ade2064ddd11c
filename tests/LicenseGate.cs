using System.Reflection;
using System.Runtime.Serialization;
using Xceed.Zip;

namespace Xceed.Tests
{
  /// <summary>
  /// The tests' only way past the licence check: an uninitialised ZipLicense goes into Licenser's
  /// private field. No key is made. Tests that create file-system or zip items call Open first.
  /// </summary>
  internal static class LicenseGate
  {
    public static void Open()
    {
      typeof( Licenser ).GetField( "m_license", BindingFlags.NonPublic | BindingFlags.Static )
        .SetValue( null, FormatterServices.GetUninitializedObject( typeof( ZipLicense ) ) );
    }
  }
}
