/*
 * Wraps .NET threads, events, semaphores and monitor locks in functions that return uint codes: 0
 * for success, and GetError's nonzero value for a null handle or a false result. The Close helpers
 * set the reference to null, which is what Event_IsCreated and Thread_WasCreated test, so a closed
 * handle reads as not created.
 */
using System.Threading;

namespace Xceed.Utils.Threading
{
    static class Threads
    {


        static uint GetError()
        {
            // The single nonzero code returned for every failure.
            return 1;
        }

        static uint HandleToWRes(object h)
        {
            // The handles come from constructors here, so only a null argument fails.
            if (h == null)
                return GetError();
            return 0;
        }
        static uint BOOLToWRes(bool v)
        {
            if (!v)
                return GetError();
            return 0;
        }

        public static uint HandlePtr_Close<T>(ref T p) where T : WaitHandle
        {
            // Accepts null and returns 0 either way.
            if (p != null)
                p.Close();
            p = null;
            return 0;
        }

        public static uint Handle_WaitObject(WaitHandle h)
        {
            h.WaitOne();
            return 0;
        }


        //Thread
        public static uint Thread_Create(ref Thread p, ParameterizedThreadStart func, object param)
        {
            p = new Thread(func);
            // A background thread does not keep the process alive, so the caller must Join to wait
            // for it.
            p.IsBackground = true;
            p.Start(param);
            return HandleToWRes(p);
        }

        //Event
        public static uint Event_Set(EventWaitHandle p)
        {
            // Set and Reset return false on failure, which maps to the error code.
            return BOOLToWRes(p.Set());
        }
        public static uint Event_Reset(EventWaitHandle p)
        {
            return BOOLToWRes(p.Reset());
        }

        public static uint ManualResetEvent_Create(ref ManualResetEvent p, int signaled)
        {
            p = new ManualResetEvent(signaled != 0);
            return HandleToWRes(p);
        }
        public static uint AutoResetEvent_Create(ref AutoResetEvent p, int signaled)
        {
            p = new AutoResetEvent(signaled != 0);
            return HandleToWRes(p);
        }
        public static uint ManualResetEvent_CreateNotSignaled(ref ManualResetEvent p)
        {
            p = new ManualResetEvent(false);
            return HandleToWRes(p);
        }
        public static uint AutoResetEvent_CreateNotSignaled(ref AutoResetEvent p)
        {
            p = new AutoResetEvent(false);
            return HandleToWRes(p);
        }

        public static uint AutoResetEvent_CreateIfNotCreated(ref AutoResetEvent p)
        {
            // Keeps an existing event, so a repeated call reuses it without resetting its state.
            if (p == null)
                p = new AutoResetEvent(false);
            return HandleToWRes(p);
        }

        public static uint ManualResetEvent_CreateIfNotCreated(ref ManualResetEvent p)
        {
            if (p == null)
                p = new ManualResetEvent(false);
            return HandleToWRes(p);
        }

        //Semaphore
        public static uint Semaphore_Create(ref Semaphore p, uint initCount, uint maxCount)
        {
            // Counts above int.MaxValue throw OverflowException from the checked cast.
            p = new Semaphore(checked((int)initCount), checked((int)maxCount));
            return HandleToWRes(p);
        }
        static uint Semaphore_Release(Semaphore p, int releaseCount, out int previousCount)
        {
            // previousCount is the count before the release. Release throws SemaphoreFullException
            // when the count would pass the maximum.
            previousCount = p.Release(releaseCount);
            return 0;
        }
        public static uint Semaphore_ReleaseN(Semaphore p, uint num)
        {
            int previousCount;
            return Semaphore_Release(p, checked((int)num), out previousCount);
        }
        public static uint Semaphore_Release1(Semaphore p)
        {
            return Semaphore_ReleaseN(p, 1);
        }

        public static uint CriticalSection_Init(ref object p)
        {
            // A plain object used as a Monitor lock.
            p = new object();
            return 0;
        }

        //Thread
        public static void Thread_Construct(out Thread p) { p = null; }
        public static bool Thread_WasCreated(Thread p) { return p != null; }
        /// <summary>
        /// Only drops the reference; the thread is neither joined nor stopped.
        /// </summary>
        public static void Thread_Close(ref Thread p) { p = null; }
        public static void Thread_Wait(Thread p) { p.Join(); }

        //Event
        public static void Event_Construct<T>(out T p) where T : EventWaitHandle { p = null; }
        public static bool Event_IsCreated(EventWaitHandle p) { return p != null; }
        public static void Event_Close<T>(ref T p) where T : EventWaitHandle { HandlePtr_Close(ref p); }
        public static void Event_Wait(EventWaitHandle p) { Handle_WaitObject(p); }

        //Semaphore
        public static void Semaphore_Construct(out Semaphore p) { p = null; }
        public static void Semaphore_Close(ref Semaphore p) { HandlePtr_Close(ref p); }
        public static void Semaphore_Wait(Semaphore p) { Handle_WaitObject(p); }

        //CriticalSection
        public static void CriticalSection_Delete(ref object p) { p = null; }
        public static void CriticalSection_Enter(object p) { System.Threading.Monitor.Enter(p); }
        /// <summary>
        /// Must be called on the thread that entered, or Monitor.Exit throws
        /// SynchronizationLockException.
        /// </summary>
        public static void CriticalSection_Leave(object p) { System.Threading.Monitor.Exit(p); }
    }
}
