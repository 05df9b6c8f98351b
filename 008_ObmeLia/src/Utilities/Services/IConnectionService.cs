/*
 * Finds the process behind a connection by port pair or by a listening port.
 */
using ObmeLia.Extensions;

namespace ObmeLia.Utilities.Services
{
    public interface IConnectionService
    {
        IProcess GetProcessWithOpenConnection(int sourcePort, int destPort);
        IProcess GetProcessFromListeningPort(int listeningPort);
    }
}
