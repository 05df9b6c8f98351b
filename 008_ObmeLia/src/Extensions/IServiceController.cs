/*
 * Service controller abstraction: lists all or running services, and exposes each service's names,
 * shutdown ability and ServiceControllerStatus.
 */
using System.Collections.Generic;
using System.ServiceProcess;

namespace ObmeLia.Extensions
{
    public interface IServiceController
    {
        IEnumerable<IServiceController> GetServices();

        IEnumerable<IServiceController> GetRunningServices();

        string ServiceName { get; }

        string DisplayName { get; }

        bool CanShutdown { get; }

        ServiceControllerStatus Status { get; }
    }
}
