/*
 * Runs one background worker that processes a work item each time it is woken and signals when it
 * is done. The owner calls CreateEvents before CreateThread, because the worker waits on
 * CompressEvent at once. The owner then sets Item, sets CompressEvent and waits on
 * CompressionCompletedEvent. StopWaitClose makes the worker exit and joins it, and Dispose does
 * that and closes the events only while a thread exists.
 */
using System;
using System.Threading;

namespace Xceed.Utils.Threading
{
    class CThreadInfo : IDisposable
    {
        public Thread Thread;
        public AutoResetEvent CompressEvent;
        public AutoResetEvent CompressionCompletedEvent;

        /// <summary>
        /// The worker reads this after each wake-up, so set it before signalling CompressEvent to
        /// end the loop.
        /// </summary>
        public volatile bool ExitThread;
        public volatile COutMemStream OutStreamSpec;
        public volatile IWriteStream OutStream;

        public volatile Xceed.FileSystem.Threading.IMultiThreadItem Item;

        public bool IsFree;
        public ulong UpdateIndex;

      
        public CThreadInfo()
        {
            ExitThread = false;
            OutStreamSpec = null;
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Without a thread nothing is released. StopWaitClose sets Thread to null, so a later
            // Dispose does nothing.
            if (this.Thread != null)
            {
                if(disposing)
                {
                    this.StopWaitClose();
                    Threads.Event_Close(ref CompressEvent);
                    Threads.Event_Close(ref CompressionCompletedEvent);

                    if (OutStreamSpec != null)
                        OutStreamSpec.Destroy();
                }

                OutStreamSpec = null;
            }
        }


        public uint CreateEvents()
        {
            uint t;
            if ((t = Threads.AutoResetEvent_CreateIfNotCreated(ref CompressEvent)) != 0)
                return t;
            return Threads.AutoResetEvent_CreateIfNotCreated(ref CompressionCompletedEvent);
        }

        public uint CreateThread()
        {
            return Threads.Thread_Create(ref Thread, FuncToRun, this);
        }

        public void StopWaitClose()
        {
            // Aborts the item and unblocks the output stream first, so a worker busy in Process or
            // blocked in a write can reach the exit check. Then it wakes the worker and waits for
            // it to end.
            ExitThread = true;

            if (Item != null)
                Item.Aborted = true;

            if (OutStreamSpec != null)
                OutStreamSpec.StopWriting(MyWindows.E_ABORT);

            if (Threads.Event_IsCreated(CompressEvent))
                CompressEvent.Set();

            Thread.Join();

            Thread = null;
        }

        void WaitAndCode()
        {
            while (true)
            {
                CompressEvent.WaitOne();
                if (ExitThread)
                    break;
                // Read once, so Process and ProcessEnded see the same item even if Item changes
                // meanwhile.
                Xceed.FileSystem.Threading.IMultiThreadItem item = Item;
                try
                {
                    try
                    {
                        Exception ex;
                        item.Process(out ex);
                        item.Exception = ex;
                    }
                    catch (System.Exception ex)
                    {
                        item.Exception = ex;

                        // Debug.WriteLine runs only in DEBUG builds. The exception and each inner
                        // exception are logged with the thread id.
                        string exceptionDisplay = String.Format("{0}: -->{1}: {2}\n{3}", Thread.CurrentThread.ManagedThreadId, ex.GetType().Name, ex.Message, ex.StackTrace);
                        System.Diagnostics.Debug.WriteLine(exceptionDisplay);

                        ex = ex.InnerException;
                        for ( ; ex != null ; ex = ex.InnerException )
                        {
                            string innerExceptionDisplay = String.Format("{0}: -->Inner exception: {1}: {2}\n{3}", Thread.CurrentThread.ManagedThreadId, ex.GetType().Name, ex.Message, ex.StackTrace);
                            System.Diagnostics.Debug.WriteLine(innerExceptionDisplay);
                        }
                    }
                }
                finally
                {
                    // Placed in finally so the owner waiting for completion is released even when
                    // Process throws.
                    item.ProcessEnded(item.Exception);
                    CompressionCompletedEvent.Set();
                }
            }
        }

        private void FuncToRun(object param)
        {
            CThreadInfo info = (CThreadInfo)param;
            info.WaitAndCode();
        }
    }
}
