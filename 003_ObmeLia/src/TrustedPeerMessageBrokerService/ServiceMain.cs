/*
 * Hosts the broker as a Windows service. OnStart builds the wrappers and services, then starts a
 * log-level monitor, then the broker, then a pipe-health watchdog tied to that broker. The three
 * started components are kept in fields so that OnStop can dispose the watchdog and monitor before
 * stopping the broker. StartAndWaitForInput runs the same start and stop sequence from a console
 * instead of the Service Control Manager.
 */
using System;
using System.Reflection;
using System.ServiceProcess;
using ObmeLia;
using ObmeLia.Communication.Rpc;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Monitoring;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using TrustedPeerMessageBrokerService.Monitoring;

namespace TrustedPeerMessageBrokerService
{
    /// <summary>
    /// Service main class.
    /// </summary>
    internal class ServiceMain : ServiceBase
    {
        private static readonly ILog Logger = LogManager.GetLogger<ServiceMain>();

        private TrustedPeerMessageBrokerService _trustedPeerMessageBrokerService;
        private PipeHealthWatchdogMonitor _pipeHealthWatchdog;
        private LoggingLevelContinuousMonitor _loggingLevelContinuousMonitor;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServiceMain()
        {
            // The name this ServiceBase reports to the Service Control Manager when it is run
            // through ServiceBase.Run.
            ServiceName = "TrustedPeerMessageBrokerService";
        }

        /// <summary>
        /// Runs when the service is started.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Logger.Info($"Service version {assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build} started.");

            // One Win32 wrapper and one marshal wrapper are shared by the certificate service, its
            // catalog locator and the user service. The Win32 wrapper is also passed to the
            // broker.
            IWin32Wrapper win32Wrapper = new Win32Wrapper();
            IMarshalWrapper marshalWrapper = new MarshalWrapper();
            IProcessService localProcessService = new ProcessService(null, null, null); // READ ONLY!
            IAuthenticodeCertificateService securityService = new AuthenticodeCertificateService(win32Wrapper, marshalWrapper, new SignedCmsService(), new FileSignatureVerifier(), new FileSignatureCatalogLocator(win32Wrapper, marshalWrapper), new HashingService());

            IRegistryService registryService = new RegistryService();
            ILocalDataService localDataService = new LocalDataService(registryService);
            IWindowsIdentityFactory windowsIdentityFactory = new WindowsIdentityFactory();
            IUserService loggedOnUserService = new UserService(localProcessService, localDataService, win32Wrapper, marshalWrapper, windowsIdentityFactory, registryService);
            IProcessFactory processFactory = new ProcessFactory();

            ILogLevelManager logLevelManager = new NLogLogLevelManager();
            IManagementEventWatcherFactory managementEventWatcherFactory = new ManagementEventWatcherFactory();
            _loggingLevelContinuousMonitor =
                new LoggingLevelContinuousMonitor(managementEventWatcherFactory, registryService, logLevelManager);

            // Started before the broker, so log-level tracking is already running while the broker
            // starts.
            _loggingLevelContinuousMonitor.Start();

            ISerializeService serializeService = new SerializeService();
            _trustedPeerMessageBrokerService =
                new TrustedPeerMessageBrokerService(
                    win32Wrapper,
                    localProcessService,
                    securityService,
                    serializeService,
                    loggedOnUserService,
                    processFactory,
                    ResilienceUtilities.GetTrustedPeerRpcRequestRetryPolicy());

            // The broker is started before the watchdog below, which probes it.
            _trustedPeerMessageBrokerService.Start();

            var pipeHealthProbe = new ElveMexPipeHealthProbe(_trustedPeerMessageBrokerService);
            // The probe and the fatal-action handler both wrap this same broker instance, and the
            // TimerAdapter drives the watchdog's timing.
            _pipeHealthWatchdog =
                new PipeHealthWatchdogMonitor(pipeHealthProbe,
                    new ElveMexRestartFatalActionHandler(_trustedPeerMessageBrokerService), new TimerAdapter());

            _pipeHealthWatchdog.Start();
        }

        /// <summary>
        /// Runs when the service is stopped.
        /// </summary>
        protected override void OnStop()
        {
            Logger.Info($"Trying to stop service");
            // The watchdog is disposed before the broker is stopped, so health checking is shut
            // down first. The null-conditional calls skip components that were never created.
            _pipeHealthWatchdog?.Dispose();
            _loggingLevelContinuousMonitor?.Dispose();

            _trustedPeerMessageBrokerService.Stop();
        }

        /// <summary>
        /// Starts this process as a CLI application.
        /// Running as a CLI application, rather than as a service, is supported for debugging purpose only.
        /// </summary>
        internal void StartAndWaitForInput(string[] args)
        {
            // Calls the service callbacks directly, without the Service Control Manager.
            // Console.ReadLine also returns null when input ends, which leads to OnStop as well.
            OnStart(args);

            Console.ReadLine(); // Keep this CLI process running as long as user does not press Enter.

            OnStop();
        }
    }
}
