using System;
using System.Text;

#if NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )

namespace Xceed.Utils.Threading
{
class CMemBlockManager
{
  private byte[] _data;
  private uint _blockSize;
  private uint _headFree;

  public bool AllocateSpace( uint numBlocks )
  {
    FreeSpace();

    if( ( _blockSize < 4 ) || ( numBlocks < 1 ) )
      return false;
    uint totalSize = unchecked( numBlocks * _blockSize );
    if( ( totalSize / _blockSize != numBlocks ) )
      return false;

    try
    {
      _data = new byte[ totalSize ];
    }
    catch( OutOfMemoryException )
    {
      return false;
    }

    uint offset = 0;
    byte[] bytes;
    uint i;

    for( i = 0; checked( i + 1 ) < numBlocks; i = checked( i + 1 ), offset = checked( offset + _blockSize ) )
    {
      bytes = BitConverter.GetBytes( checked( offset + _blockSize ) );
      Buffer.BlockCopy( bytes, 0, _data, checked( (int)offset ), 4 );
    }
    bytes = BitConverter.GetBytes( uint.MaxValue );
    Buffer.BlockCopy( bytes, 0, _data, checked( (int)offset ), 4 );

    _headFree = 0;
    return true;
  }

  public void FreeSpace()
  {
    _data = null;
    _headFree = uint.MaxValue;
  }

  public uint _AllocateBlock()
  {
    if( _headFree == uint.MaxValue )
      return uint.MaxValue;

    uint res = _headFree;
    _headFree = BitConverter.ToUInt32( _data, checked( (int)_headFree ) );

    return res;
  }

  public void _FreeBlock( uint p )
  {
    if( p == uint.MaxValue )
      return;

    byte[] bytes = BitConverter.GetBytes( _headFree );
    Buffer.BlockCopy( bytes, 0, _data, checked( (int)p ), 4 );

    _headFree = p;
  }

  public CMemBlockManager()
    : this( 1024u * 1024u )
  {
  }

  public CMemBlockManager( uint blockSize )
  {
    _data = null;
    _blockSize = blockSize;
    _headFree = uint.MaxValue;
  }

  public byte[] Data
  {
    get
    {
      return _data;
    }
  }

  public uint GetBlockSize()
  {
    return _blockSize;
  }
}

}

#endif // NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )
