using System.IO;
using System.Text;
using Xceed.Utils.Collections; 




namespace Xceed.Zip
{
  /// <summary>
  /// Pools BinaryWriter instances used to write header data, so each header write reuses one fixed
  /// 64K buffer instead of allocating a new one.
  /// </summary>
  class ZipHeaderBinaryWriterCache : ObjectCache<BinaryWriter> 
  {
    protected override BinaryWriter CreateObject() 
    {
      //we reserve 64K of memory by default for the internal buffer of the MemoryStream
      
      //used to write header's data
      byte[] headerDataBuffer = new byte[ 65536 ];      
      // The buffer is fixed-size and not expandable, so a header longer than 65536 bytes fails to
      // write instead of growing the stream.
      MemoryStream memStream = new MemoryStream( headerDataBuffer, 0, headerDataBuffer.Length, true, true );
      // Strings written through this writer are encoded as UTF-8.
      BinaryWriter bwriter = new BinaryWriter( memStream, System.Text.Encoding.UTF8 );

      return bwriter;
    }

    protected override void ResetObject( BinaryWriter writer ) 
    {      
      Stream stream = writer.BaseStream;
      
      //must set the position to 0, otherwise a new Write won't start at the beginning of the Stream
      stream.Position = 0;
    }
  }
}
