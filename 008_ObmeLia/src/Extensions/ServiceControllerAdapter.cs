using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace ObmeLia.Extensions
{
    /// <summary>
    /// Wraps a ServiceController. The parameterless instance wraps none and serves only to list
    /// the services.
    /// </summary>
    public class ServiceControllerAdapter : IServiceController
    {
        private readonly ServiceController _serviceController;

        /// <summary>
        /// This instance wraps no controller; its properties dereference the field, so only
        /// GetServices and GetRunningServices can be used on it.
        /// </summary>
        public ServiceControllerAdapter()
        {
        }

        public ServiceControllerAdapter(ServiceController serviceController)
        {
            _serviceController = serviceController;
        }

        public IEnumerable<IServiceController> GetServices()
        {
            // The query is deferred, so each enumeration reads the service list again.
            return ServiceController.GetServices().Select(service => new ServiceControllerAdapter(service));
        }

        public IEnumerable<IServiceController> GetRunningServices()
        {
            // The filter reads the Status of each service as the list is enumerated.
            return GetServices().Where(service => service.Status == ServiceControllerStatus.Running);
        }

        public string ServiceName => _serviceController.ServiceName;

        public string DisplayName => _serviceController.DisplayName;

        public bool CanShutdown => _serviceController.CanShutdown;

        public ServiceControllerStatus Status => _serviceController.Status;
    }
}
