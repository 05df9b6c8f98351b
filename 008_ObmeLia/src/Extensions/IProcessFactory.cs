/*
 * Finds running processes, all or by name, and starts one from a path.
 */
namespace ObmeLia.Extensions
{
    public interface IProcessFactory
    {
        IProcess[] GetProcessesByName(string processName);
        IProcess[] GetProcesses();
        IProcess StartProcess(string path);
    }
}
