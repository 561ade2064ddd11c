/*
 * Buffers a producer's output in fixed-size blocks taken from a shared block manager, holding the
 * bytes in memory until the consumer either switches the stream to a real output stream or stops
 * it. Write copies into the current block. When the blocks run out, it waits on a fixed-order
 * array of handles: stop, switch to real stream and, in lock mode, the manager's semaphore that
 * grants one more block. After the switch, the buffered blocks are written out and later writes go
 * straight to OutSeqStream. CreateEvents must run before Init and Write, since both use the events
 * and the wait arrays it builds.
 */
using System;
using System.IO;
using System.Threading;



namespace Xceed.Utils.Threading
{

    class COutMemStream : System.IO.Stream, IWriteStream, ISequentialWriteStream, IDisposable, ISeekStream
    {
        CMemBlockManagerMt _memManager;
        /// <summary>
        /// The write position is a block index into Blocks.Blocks plus a byte offset inside that
        /// block, and GetPos combines them.
        /// </summary>
        volatile uint _curBlockIndex;
        volatile uint _curBlockPos;

        /// <summary>
        /// Write, Seek and SetSize check this first, and once it is true they send calls to the
        /// output streams instead of the blocks.
        /// </summary>
        volatile bool _realStreamMode;
        volatile bool _disposed;
        volatile bool _unlockEventWasSent;

        ManualResetEvent StopWritingEvent;
        ManualResetEvent WriteToRealStreamEvent;
        uint StopWriteResult;

        CMemLockBlocks Blocks;

        volatile ISequentialWriteStream OutSeqStream;

        volatile IWriteStream OutStream;
        /// <summary>
        /// The order of these arrays matters because the index WaitAny returns (0, 1 or 2) selects
        /// the case in Write. The no-lock array has no semaphore, so a writer out of blocks can
        /// only wait for stop or the switch.
        /// </summary>
        WaitHandle[] m_lockModeEvents;
        WaitHandle[] m_noLockModeEvents;

        public void Free()
        {
            // Returns every held block to the manager and turns lock mode back on, so a writer
            // that runs out of blocks again waits on the semaphore.
            Blocks.Free(_memManager);
            Blocks.LockMode = true;
        }

        public void Init()
        {
            // Needs CreateEvents first, and only the real-stream event is cleared here;
            // StopWritingEvent keeps its state.
            WriteToRealStreamEvent.Reset();
            _unlockEventWasSent = false;
            _realStreamMode = false;
            _disposed = false;
            Free();
            _curBlockPos = 0;
            _curBlockIndex = 0;
        }

        /// <summary>
        /// Adds a block for which the caller already holds the manager's semaphore, so the first
        /// writes don't wait for one.
        /// </summary>
        public void AddReservedBlock()
        {
            Blocks.Blocks.Add(_memManager.AllocateBlock());
        }

        public void DetachData(CMemLockBlocks blocks)
        {
            // Hands the held blocks over to the given collection, then resets this stream's own
            // list and lock mode.
            Blocks.Detach(blocks, _memManager);
            Free();
        }


        public void WriteToRealStream()
        {
            // Writes the whole buffer to OutSeqStream in block-size pieces and returns the blocks.
            // It then signals the switch, so a writer blocked in Write wakes through case 1.
            Blocks.WriteToStream(_memManager, _memManager.GetBlockSize(), OutSeqStream);
            Blocks.Free(_memManager);
            SetRealStreamMode();
        }


        public override void Write(byte[] data, int offset, int size)
        {
            ISequentialWriteStream t = (ISequentialWriteStream)this;
            t.Write(data, offset, size);
        }

        /// <summary>
        /// Returns the bytes accepted, which is less than size when StopWriting ends the wait
        /// first. In real-stream mode the call skips the disposed check.
        /// </summary>
        int Xceed.Utils.Threading.ISequentialWriteStream.Write(byte[] data, int offset, int size)
        {
            if (_realStreamMode)
                return OutSeqStream.Write(data, offset, size);
            if (_disposed)
                throw new ObjectDisposedException("OutMemStream");

            int writtenTotal = 0;
            while (size != 0)
            {
                if (_curBlockIndex < Blocks.Blocks.Size())
                {
                    byte[] dest = _memManager.Data;
                    // Block entries are offsets into the manager's single shared Data array.
                    uint destPos = Blocks.Blocks[_curBlockIndex] + _curBlockPos;
                    uint remain = _memManager.GetBlockSize() - _curBlockPos;
                    // Copies at most the rest of the current block. For example, with block size
                    // 4, position 3 and 5 bytes left, it copies 1 byte; that fills the block, so
                    // the index advances and the position resets to 0 below.
                    if (size < remain) remain = (uint)size;


                    Buffer.BlockCopy(data, offset, dest, (int)destPos, (int)remain);
                    writtenTotal += (int)remain;
                    offset += (int)remain;
                    size -= (int)remain;

                    _curBlockPos += remain;

                    // TotalSize keeps the highest position ever written, so rewriting from the
                    // start after Seek does not shrink it.
                    ulong endPos = this.GetPos();
                    if (endPos > Blocks.TotalSize)
                        Blocks.TotalSize = endPos;

                    if (_curBlockPos == _memManager.GetBlockSize())
                    {
                        _curBlockIndex++;
                        _curBlockPos = 0;
                    }
                }
                else
                {
                    int index;
                    // In no-lock mode no new block can be granted, so the writer waits until it is
                    // stopped or switched.
                    if (Blocks.LockMode)
                        index = WaitHandle.WaitAny(m_lockModeEvents);
                    else index = WaitHandle.WaitAny(m_noLockModeEvents);

                    switch (index)
                    {
                        // Stop was requested, so report what was copied so far.
                        case 0: return writtenTotal;
                        case 1:
                            {
                                // Set before the buffer is written out, so writes from now on go
                                // straight through.
                                _realStreamMode = true;
                                WriteToRealStream();
                                writtenTotal += OutSeqStream.Write(data, offset, size);
                                return writtenTotal;
                            }
                        case 2:
                            // Taking the semaphore reserves one block. A uint.MaxValue from the
                            // allocator is treated as out of memory.
                            uint blockIndex = _memManager.AllocateBlock();
                            Blocks.Blocks.Add(blockIndex);
                            if (Blocks.Blocks.Back() == uint.MaxValue)
                                throw new OutOfMemoryException();
                            break;
                        default: return writtenTotal;
                    }
                }
            }

            return writtenTotal;
        }


        /// <summary>
        /// Buffered mode supports only reading the position (Current with 0) and rewinding to the
        /// start (Begin with 0); other requests throw. Real-stream mode needs the random-access
        /// stream from SetOutStream, since SetSeqOutStream leaves OutStream null.
        /// </summary>
        public override long Seek(long offset, System.IO.SeekOrigin seekOrigin)
        {
            if (_realStreamMode)
            {
                if (OutStream == null)
                    throw new ArgumentNullException("OutStream");
                return OutStream.Seek(offset, seekOrigin);
            }


            if (seekOrigin == SeekOrigin.Current)
            {
                if (offset != 0)
                    throw new System.NotImplementedException("offset != 0 with SeekOrigin.Current");
            }
            else if (seekOrigin == SeekOrigin.Begin)
            {
                if (offset != 0)
                    throw new System.NotImplementedException("offset != 0 with SeekOrigin.Begin");
                _curBlockIndex = 0;
                _curBlockPos = 0;
            }
            else
            {
                throw new System.NotImplementedException();
            }

            return (long)GetPos();
        }


        public void SetSize(long newSize)
        {
            if (_realStreamMode)
            {
                if (OutStream == null)
                    throw new ArgumentNullException("OutStream");
                OutStream.SetSize(newSize);
            }
            // Also applied in real-stream mode, after the size has been forwarded.
            Blocks.TotalSize = (ulong)newSize;
        }

        ulong GetPos()
        {
            // Computed in ulong so large block counts don't wrap. For example, block size 65536,
            // index 2 and offset 10 give 131082.
            return (ulong)_curBlockIndex * (ulong)_memManager.GetBlockSize() + (ulong)_curBlockPos;
        }

        public uint CreateEvents()
        {
            // Stops at a nonzero result from the first event. The arrays capture the manager's
            // Semaphore as it is at this point, so it must already exist for WaitAny to accept the
            // array.
            uint t = Threads.ManualResetEvent_CreateIfNotCreated(ref StopWritingEvent);
            if (t != 0) return t;
            t = Threads.ManualResetEvent_CreateIfNotCreated(ref WriteToRealStreamEvent);
            m_lockModeEvents = new WaitHandle[] { StopWritingEvent, WriteToRealStreamEvent, _memManager.Semaphore };
            m_noLockModeEvents = new WaitHandle[] { StopWritingEvent, WriteToRealStreamEvent };
            return t;
        }

        public void SetOutStream(Xceed.Utils.Threading.IWriteStream outStream)
        {
            // Gives both seek-capable and sequential access through the same object.
            OutStream = outStream;
            OutSeqStream = outStream;
        }

        public void SetSeqOutStream(ISequentialWriteStream outStream)
        {
            OutStream = null;
            OutSeqStream = outStream;
        }

        /// <summary>
        /// Disposes both references. When they were set by SetOutStream they are the same object,
        /// so it receives Dispose twice.
        /// </summary>
        public void ReleaseOutStream()
        {
            if (OutStream != null)
            {
                OutStream.Dispose();
                OutStream = null;
            }
            if (OutSeqStream != null)
            {
                OutSeqStream.Dispose();
                OutSeqStream = null;
            }
        }

        public COutMemStream(CMemBlockManagerMt memManager)
        {
            Blocks = new CMemLockBlocks(); _memManager = memManager;
        }

        public void Destroy()
        {
            // Full teardown: closes both events and disposes the base stream. Stream.Dispose, by
            // contrast, only marks this stream disposed.
            this.Dispose(true, true);
        }

        protected override void Dispose(bool explicitDispose)
        {
            this.Dispose(explicitDispose, false);
        }

        protected void Dispose(bool explicitDispose, bool real)
        {
            if (real)
            {
                if (explicitDispose)
                {
                    if (real)
                    {
                        Threads.Event_Close(ref StopWritingEvent);
                        Threads.Event_Close(ref WriteToRealStreamEvent);
                    }
                }
                base.Dispose(explicitDispose);
            }

            // Buffered writes throw after this is set.
            _disposed = true;
        }

        public bool WasUnlockEventSent()
        {
            return _unlockEventWasSent;
        }

        public void SetRealStreamMode()
        {
            // Wakes a writer waiting in Write, and WasUnlockEventSent reports true from now on.
            _unlockEventWasSent = true;
            WriteToRealStreamEvent.Set();
        }

        public void StopWriting(uint res)
        {
            // The writer waiting in Write returns its partial count; the result code is only
            // stored here.
            StopWriteResult = res;
            StopWritingEvent.Set();
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            SetSize(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Position
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override long Length
        {
            get { throw new NotImplementedException(); }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }
    }

}
