using System.IO;

namespace Xceed.Zip
{
  /// <summary>
  /// One extra field of a zip header (APPNOTE 4.5). Read fills the item header from the field's
  /// data; Write puts the field's data (without its tag and size) for the item header, and writes
  /// nothing when the field has nothing to say, in which case the field is left out.
  /// </summary>
  internal abstract class ExtraHeader
  {
    protected ExtraHeader( ushort signature )
    {
      m_signature = signature;
    }

    public ushort Signature
    {
      get { return m_signature; }
    }

    public abstract void Read( ItemHeader header, byte[] data, int offset, int count, bool central );

    public abstract void Write( ItemHeader header, BinaryWriter writer, bool central );

    /// <summary>
    /// The field that reads the given signature, or an UnknownExtraHeader that keeps its bytes.
    /// </summary>
    public static ExtraHeader Create( ushort signature )
    {
      switch( signature )
      {
        case Zip64ExtraHeader.ExtraSignature:
          return new Zip64ExtraHeader();
        case AesExtraHeader.ExtraSignature:
          return new AesExtraHeader();
        case UnicodeExtraHeader.ExtraSignature:
          return new UnicodeExtraHeader();
        case FileTimesExtraHeader.ExtraSignature:
          return new FileTimesExtraHeader();
        case ExtendedTimeStampExtraHeader.ExtraSignature:
          return new ExtendedTimeStampExtraHeader();
        case UTF8FilenameExtraHeader.ExtraSignature:
          return new UTF8FilenameExtraHeader();
        case UTF8CommentExtraHeader.ExtraSignature:
          return new UTF8CommentExtraHeader();
        default:
          return new UnknownExtraHeader( signature );
      }
    }

    private ushort m_signature;
  }
}
