/*
 * Wraps blocking thread sleep; the timeout is given in milliseconds.
 */
namespace ObmeLia.Extensions
{
    public interface IThread
    {
        void Sleep(int millisecondsTimeout);
    }
}
