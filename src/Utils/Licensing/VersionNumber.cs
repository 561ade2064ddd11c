using System;
using System.Globalization;

namespace Xceed.Utils.Licensing
{
  /// <summary>
  /// A "Major.Minor" version, ordered by major then minor.
  /// </summary>
  internal class VersionNumber : IComparable
  {
    public VersionNumber( int major, int minor )
    {
      m_major = major;
      m_minor = minor;
    }

    public VersionNumber( string version )
    {
      // Checked first, so a malformed string throws ArgumentException rather than an error from
      // int.Parse or the array index.
      if( !VersionNumber.TryParse( version ) )
        throw new ArgumentException( "The version must be of the form Major.Minor.", "version" );

      string[] parts = version.Split( '.' );
      m_major = int.Parse( parts[ 0 ], CultureInfo.InvariantCulture );
      m_minor = int.Parse( parts[ 1 ], CultureInfo.InvariantCulture );
    }

    public static bool TryParse( string version )
    {
      if( version == null )
        return false;

      string[] parts = version.Split( '.' );
      int value;

      // NumberStyles.None allows digits only, so signs, spaces, empty parts and values beyond
      // Int32 fail, and "1.2.3" fails on the part count.
      return ( parts.Length == 2 )
        && int.TryParse( parts[ 0 ], NumberStyles.None, CultureInfo.InvariantCulture, out value )
        && int.TryParse( parts[ 1 ], NumberStyles.None, CultureInfo.InvariantCulture, out value );
    }

    public int CompareTo( object obj )
    {
      // Only a VersionNumber can be compared; any other type throws InvalidCastException.
      VersionNumber other = ( VersionNumber )obj;

      if( m_major != other.m_major )
        return m_major.CompareTo( other.m_major );

      // Minor compares as a number, so 1.10 is above 1.9.
      return m_minor.CompareTo( other.m_minor );
    }

    public override string ToString()
    {
      return m_major.ToString( CultureInfo.InvariantCulture ) + "." + m_minor.ToString( CultureInfo.InvariantCulture );
    }

    private int m_major;
    private int m_minor;
  }
}
