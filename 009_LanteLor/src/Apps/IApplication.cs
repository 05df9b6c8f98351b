/*
 * Contract for a runnable app: an awaitable Run and an integer ExitCode.
 */
using System.Threading.Tasks;

namespace LanteLor.Apps
{
    public interface IApplication
    {
        int ExitCode { get; }

        Task Run();
    }
}
