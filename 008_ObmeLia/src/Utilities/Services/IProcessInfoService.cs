/*
 * Reads the name, version, admin status and user SID of a given process, plus the current
 * process's user SID.
 */
using ObmeLia.Extensions;

namespace ObmeLia.Utilities.Services
{
    public interface IProcessInfoService
    {
        string GetNameFromProcess(IProcess process);

        string GetVersionFromProcess(IProcess process);

        bool IsAdministrator(IProcess process);

        string GetUserSidFromProcess(IProcess process);

        string GetUserSidFromCurrentProcess();
    }
}
