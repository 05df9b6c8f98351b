/*
 * Entry point that hands one ServiceMain instance to the Windows service control manager.
 */
using System.ServiceProcess;

namespace AutoUpdateService
{
    public class Program
    {
        public static void Main()
        {
            // Blocks until the service stops.
            ServiceBase.Run(new ServiceBase[] { new ServiceMain() });
        }
    }
}
