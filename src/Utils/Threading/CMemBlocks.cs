#if NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )

namespace Xceed.Utils.Threading
{
class CMemBlocks
{
  private void Free( CMemBlockManagerMt manager )
  {
    while( Blocks.Size() > 0 )
    {
      manager.FreeBlock( Blocks.Back() );
      Blocks.DeleteBack();
    }
    TotalSize = 0;
  }

  public void FreeOpt( CMemBlockManagerMt manager )
  {
    Free( manager );
    Blocks.ClearAndFree();
  }

  public ulong TotalSize;

  public CRecordVector<uint> Blocks = new CRecordVector<uint>();

  public uint WriteToStream( CMemBlockManager manager, uint blockSize, ISequentialWriteStream outStream )
  {
    ulong totalSize = this.TotalSize;

    uint i = 0;
    while( totalSize > 0 )
    {
      uint curSize = blockSize;
      if( totalSize < curSize )
        curSize = checked( (uint)totalSize );

      if( i >= Blocks.Size() )
        return MyWindows.E_FAIL;

      uint hr = StreamUtils.WriteStream( outStream, manager.Data, checked( (int)Blocks[ i ] ), curSize );

      if( hr != MyWindows.S_OK )
        return hr;

      totalSize = checked ( totalSize - curSize );
      i = checked( i + 1 );
    }
    return MyWindows.S_OK;
  }
}

class CMemLockBlocks : CMemBlocks
{
  public bool LockMode = true;

  public void FreeBlock( int index, CMemBlockManagerMt memManager )
  {
    memManager.FreeBlock( this.Blocks[ index ], this.LockMode );
    this.Blocks[ index ] = uint.MaxValue;
  }

  public void Free( CMemBlockManagerMt memManager )
  {
    while( Blocks.Size() > 0 )
    {
      FreeBlock( checked( (int)( Blocks.Size() - 1 ) ), memManager );
      this.Blocks.DeleteBack();
    }
    TotalSize = 0;
  }

  public uint SwitchToNoLockMode( CMemBlockManagerMt memManager )
  {
    if( LockMode )
    {
      if( this.Blocks.Size() > 0 )
      {
        uint res = memManager.ReleaseLockedBlocks( checked( (int)( this.Blocks.Size() ) ) );
        if( res != 0 )
          return res;        
      }
      LockMode = false;
    }
    return 0;
  }

  public void Detach( CMemLockBlocks blocks, CMemBlockManagerMt memManager )
  {
    blocks.Free( memManager );
    blocks.LockMode = this.LockMode;
    ulong size = 0;
    uint blockSize = memManager.GetBlockSize();

    for( int i = 0, n = checked( (int)( this.Blocks.Size() ) ) ; i < n ; i = checked( i + 1 ) )
    {
      if( size < ( this.TotalSize ) )
        blocks.Blocks.Add( this.Blocks[ i ] );
      else
        FreeBlock( i, memManager );
      this.Blocks[ i ] = uint.MaxValue;
      size = checked( size + blockSize );
    }
    blocks.TotalSize = this.TotalSize;
    Free( memManager );
  }
}

class CMemBlocks2 : CMemLockBlocks
{
  public bool Defined;
  public Xceed.FileSystem.Threading.IMultiThreadItem Item;
}

}

#endif // NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )
