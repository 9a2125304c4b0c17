using System.Threading;

namespace LEDBarLibrary.Interface
{
    /// <summary>
    /// One named system mutex taken around every page/index/data port sequence, so writes from
    /// different threads or programs do not interleave.
    /// </summary>
    public class LEDMutex
    {
        private static readonly Mutex PortMutex = new Mutex(false, "PELRAVEL_LEDBar_PortIO");

        public static void Acquire()
        {
            try
            {
                PortMutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The wait still owns the mutex when its last owner died holding it.
            }
        }

        public static void Release()
        {
            PortMutex.ReleaseMutex();
        }
    }
}
