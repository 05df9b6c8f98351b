/*
 * Turns System.Diagnostics.Process objects into ProcessAdapter instances exposed as IProcess,
 * either for existing processes or for one started from a path.
 */
using System.Diagnostics;
using System.Linq;

namespace ObmeLia.Extensions;

public class ProcessFactory : IProcessFactory
{
    public IProcess[] GetProcessesByName(string processName)
    {
        // Select yields ProcessAdapter[], and array covariance lets it be returned as IProcess[].
        return Process.GetProcessesByName(processName).Select(p => new ProcessAdapter(p)).ToArray();
    }

    public IProcess[] GetProcesses()
    {
        // The explicit type arguments make Select produce IProcess, so ToArray builds an
        // IProcess[] directly.
        return Process.GetProcesses().Select<Process, IProcess>(p => new ProcessAdapter(p)).ToArray();
    }

    public IProcess StartProcess(string path)
    {
        return new ProcessAdapter(Process.Start(path));
    }
}
