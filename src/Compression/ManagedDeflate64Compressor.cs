using System.IO;

namespace Xceed.Compression
{
  /// <summary>
  /// Deflate64, through the encoder of this library: no package encodes it.
  /// </summary>
  internal class ManagedDeflate64Compressor : Compressor
  {
    #region Fields

    private int m_level;

    #endregion

    #region Constructors

    public ManagedDeflate64Compressor( int level )
    {
      m_level = level;
    }

    #endregion

    #region Methods

    internal override Stream CreateStream( Stream output )
    {
      return new Deflate64EncoderStream( output, m_level );
    }

    #endregion
  }
}
