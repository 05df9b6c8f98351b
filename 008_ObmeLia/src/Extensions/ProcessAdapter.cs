/*
 * Wraps a System.Diagnostics.Process behind IProcess, forwarding name, id, handle, main-module
 * lookup and disposal to it.
 */
using System.Diagnostics;


namespace ObmeLia.Extensions
{
    public class ProcessAdapter : IProcess
    {
        private Process _process;

        public ProcessAdapter(Process process)
        {
            _process = process;
            // The owner is read once here through GetOwner and kept, so later reads of
            // ProcessOwner never go back to the process.
            ProcessOwner = process.GetOwner();
        }

        public string ProcessName
        {
            get { return _process.ProcessName; }
        }

        public int Id
        {
            get { return _process.Id; }
        }

        public IntPtr Handle
        {
            get { return _process.Handle; }
        }

        public string ProcessOwner { get; }

        public string GetMainModuleFileName()
        {
            return _process.GetMainModuleFileName();
        }

        public void Dispose()
        {
            _process.Dispose();
        }
    }
}
