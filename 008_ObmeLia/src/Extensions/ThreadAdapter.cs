/*
 * Implements IThread.Sleep by calling Thread.Sleep, which blocks the calling thread.
 */
using System.Threading;

namespace ObmeLia.Extensions
{
    public class ThreadAdapter : IThread
    {
        public void Sleep(int millisecondsTimeout) => Thread.Sleep(millisecondsTimeout);
    }
}
