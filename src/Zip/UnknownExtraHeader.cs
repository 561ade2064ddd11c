using System;
using System.IO;

namespace Xceed.Zip
{
  /// <summary>
  /// An extra field this library doesn't read: its bytes are kept and written back as they are.
  /// </summary>
  internal class UnknownExtraHeader : ExtraHeader
  {
    public UnknownExtraHeader( ushort signature )
      : base( signature )
    {
    }

    public override void Read( ItemHeader header, byte[] data, int offset, int count, bool central )
    {
      m_data = new byte[ count ];
      Array.Copy( data, offset, m_data, 0, count );
    }

    public override void Write( ItemHeader header, BinaryWriter writer, bool central )
    {
      writer.Write( m_data );
    }

    private byte[] m_data = new byte[ 0 ];
  }
}
