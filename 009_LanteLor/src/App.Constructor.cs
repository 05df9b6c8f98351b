/*
 * Builds the application's whole service graph when the app starts, using a launch URI. It first
 * loads embedded resources into the shared Redux Store, then builds low-level Win32, registry and
 * process wrappers. From those it builds the certificate-checking HTTP clients, a named-pipe RPC
 * client, health monitoring, session logout and authenticator services, and the action and command
 * layers. Each service is created only after every service passed to it, so reordering the steps
 * breaks construction. Last, it starts the continuous monitors, may start a two-hour timer, and
 * dispatches Running to the Store.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using LanteLor.Monitoring;
using LanteLor.Models;
using LanteLor.Properties;
using LanteLor.State;
using LanteLor.State.Actions;
using LanteLor.Utilities.Services;
using ObmeLia.Health;
using ObmeLia.Utilities.Services.Bluetooth;
using ObmeLia.Browser;
using ObmeLia.Logging;
using ObmeLia.Web;
using ObmeLia.Firewall;
using ObmeLia.Communication;
using ObmeLia.Communication.Rpc;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Communication.RouteOptions;

using Microsoft.Shell;

using Redux;
using ObmeLia.Web.Services;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Enums;
using LanteLor.Delegates;
using ObmeLia.Update;
using System.Linq;
using System.Timers;
using Microsoft.Win32;
using System.Reflection;
using ObmeLia.Configuration;
using ObmeLia.Monitoring;
using ObmeLia.SessionBridge.Services;
using System.Threading;
using ObmeLia.SessionBridge;
using Polly;


#nullable enable
namespace LanteLor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp, IUriHandler
    {
        /// <summary>
        /// Forwards get and set to a backing field; the constructor assigns it once, after the
        /// authenticator service is built.
        /// </summary>
        private ObmeLia.DesktopAuthenticator.Services.IDesktopAuthenticatorCommandQueue DesktopAuthenticatorCommandQueue
        {
            get => this.gh;
            set => this.gh = value;
        }

        private ObmeLia.SessionBridge.Services.IRdpVirtualChannelService RdpVirtualChannelService
        {
            get => this.gi;
            set => this.gi = value;
        }

        private ObmeLia.SessionBridge.Services.IRdpVirtualChannelManager RdpVirtualChannelManager
        {
            get => this.gj;
            set => this.gj = value;
        }

        private IWindowsIdentityFactory WindowsIdentityFactory
        {
            get => this.gk;
            set => this.gk = value;
        }

        private IMetricReporter MetricReporter
        {
            get => this.gl;
            set => this.gl = value;
        }

        private IResiliencePipelineProvider ResiliencePipelineProvider
        {
            get => this.gm;
            set => this.gm = value;
        }

        /// <summary>
        /// The launch URI is stored as given, with no checks. Setting-up steps here run on the
        /// thread creating the App, which is also the thread that owns Dispatcher.
        /// </summary>
        public App(string launchUri)
        {
            LaunchUri = launchUri;

            // Runs before any service below is created.
            CleanUpDeprecatedUserSettings();

            // Created first because several services below take this same instance.
            RegistryService = new RegistryService();

            // Kept local; the same factory instance is passed to each monitor that takes one near
            // the end of the constructor.
            var managementEventWatcherFactory = new ManagementEventWatcherFactory();
            LogLevelManager = new NLogLogLevelManager();

            FileService = new ObmeLia.Utilities.Services.FileService();
            SerializeService = new ObmeLia.Utilities.Services.SerializeService();
            ResourcesService = new ResourcesService();

            // May be null; the value is passed as is to ServerCertificateService further down.
            HashSet<string>? pinnedCaCertificatesThumbprints = ResourcesService.LoadPinnedCaCertificatesFromResources();

            // A failure here is logged and reported but does not stop startup. A null result
            // dispatches nothing, so the Store keeps its prior remediation state.
            try
            {
                var remediationResources = RemediationResources.LoadFromResource(new Uri(RemediationResource), ResourcesService, SerializeService);
                if (remediationResources != null)
                {
                    Store.Dispatch(new SetRemediationResourcesAction(remediationResources));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorAndReport(RemediationResource, ex);
            }

            // Same pattern, but LoadFromResource fills the object in place, and the action is
            // dispatched only when loading did not throw.
            try
            {
                var healthStatusResources = new HealthStatusResources();
                healthStatusResources.LoadFromResource(new Uri(HealthStatusTitleResource), ResourcesService, SerializeService);

                Store.Dispatch(new SetHealthStatusResourcesAction(healthStatusResources));
            }
            catch (Exception ex)
            {
                logger.ErrorAndReport(HealthStatusTitleResource, ex);
            }

            // Logged even if either load failed, because both failures are caught above.
            logger.Info("Loaded resources");

            ServerCertificateService = new ServerCertificateService(pinnedCaCertificatesThumbprints);

            UpdateService = new UpdateService(new UpdateApi(), RegistryService);

            ConnectionService = new ConnectionService();
            ProcessService = new ProcessService();
            LocalDataService = new LocalDataService(RegistryService);

            // These two wrappers are created once and shared by the user, process-info, signature,
            // password and named-pipe services below.
            DllImportWrapper = new Win32Wrapper();
            MarshalWrapper = new MarshalWrapper();
            WindowsIdentityFactory = new ObmeLia.Utilities.WindowsIdentityFactory();

            UserService = new UserService(
                ProcessService,
                LocalDataService,
                DllImportWrapper,
                MarshalWrapper,
                WindowsIdentityFactory,
                RegistryService);

            // Must follow UserService, which it takes as a dependency.
            ProcessInfoService = new ProcessInfoService(
                ProcessService,
                RegistryService,
                UserService,
                DllImportWrapper,
                MarshalWrapper);

            FilesystemService = new FilesystemService();

            SignedCmsService = new SignedCmsService();
            FileSignatureVerifier = new FileSignatureVerifier();
            FileSignatureCatalogLocator = new FileSignatureCatalogLocator(DllImportWrapper, MarshalWrapper);
            HashingService = new HashingService();

            // Combines the four signature helpers built just above; this instance is then given to
            // both HTTP clients and to the named-pipe client.
            AuthenticodeCertificateService = new AuthenticodeCertificateService(
                DllImportWrapper,
                MarshalWrapper,
                SignedCmsService,
                FileSignatureVerifier,
                FileSignatureCatalogLocator,
                HashingService);

            // Idle connections are not kept, so this application always gets the updated certs
            System.Net.ServicePointManager.MaxServicePointIdleTime = 0;

            // Allows 4 * 60 = 240 requests per 1 * 60 = 60-second window, an average of 4 per
            // second. Both HTTP clients receive this single instance.
            RateLimitEnforcement = new RateLimitEnforcement(new DateTimeProvider(), requestLimit: 4 * 60, windowSeconds: 1 * 60);

            // Unlike LocalHTTPClient, this client also receives ServerCertificateService, which
            // holds the pinned CA thumbprints loaded earlier.
            ValnovanHTTPClient = new ValnovanHTTPClient(
                SerializeService,
                ServerCertificateService,
                AuthenticodeCertificateService,
                ConnectionService,
                ProcessInfoService,
                ProcessService,
                RateLimitEnforcement);

            LocalHTTPClient = new LocalHTTPClient(
                SerializeService,
                AuthenticodeCertificateService,
                ConnectionService,
                ProcessInfoService,
                ProcessService,
                RateLimitEnforcement);

            // Uses the local client and a port range taken from constants.
            CalriLiaService = new CalriLiaService(
                LocalHTTPClient,
                Constants.CalriLia.HttpListenerPortRange);

            WmiService = new WmiService();
            var userConsentVerifierWrapper = new UserConsentVerifierWrapper();

            SystemService = new SystemService(
                MarshalWrapper,
                DllImportWrapper,
                WmiService,
                ProcessService,
                userConsentVerifierWrapper,
                initializeDsregCmdCache: true);
            FirewallManager = new FirewallManager();
            PackageService = new PackageService(); // This class queries for windows features that could slow down the application. Keep this as the last package service in order to reduce the impact

            TimeService = new TimeService();
            PasswordService = new PasswordService(UserService, DllImportWrapper, MarshalWrapper);

            // These form a chain: system state feeds the auto-updater state, which feeds
            // ConfigurationService. ConfigurationService then feeds the key, Bluetooth and
            // logout-storage services below.
            AutoUpdaterStateService = new AutoUpdaterStateService(SystemService);
            AppIsLatestVersionService = new ObmeLia.Utilities.Services.AppIsLatestVersionService(ValnovanHTTPClient);
            ConfigurationService = new ConfigurationService(ProcessService, RegistryService, AutoUpdaterStateService);
            AllowedAKeyService = new AllowedAKeyService(ConfigurationService);

            TpmConnector = new TpmConnector();

            BluetoothStatusService = new BluetoothStatusService(new BluetoothDeviceSource(WmiService), ConfigurationService);
            SessionLogoutStorageService = new SessionLogoutStorageService(ConfigurationService);

            // The named-pipe client only accepts a server that PipeServerIdentityValidator
            // confirms as a privileged service. Connection attempts follow the RPC retry policy.
            var rpcService = new RpcConnectionFactory(
                new NamedPipeClientService(
                    new NamedPipeConnectionFactory(),
                    AuthenticodeCertificateService,
                    ProcessService,
                    DllImportWrapper,
                    PipeServerRequirement.PrivilegedService(
                        new PipeServerIdentityValidator(ProcessService, DllImportWrapper))),
                SerializeService,
                ObmeLia.Utilities.ResilienceUtilities.GetRpcConnectionRetryPolicy());

            // This one RPC client is shared by the encryption, security agent, logout, health
            // reporter, authenticator and command services.
            RpcClientService = new RpcClientService(rpcService);

            EncryptionStateService = new EncryptionStateService(
                RpcClientService,
                new WindowsPropertyEncryptionDetectionService());

            SecurityAgentService = new SecurityAgentService(RpcClientService);

            // Takes the Store, the running assembly and most services built so far, so it has to
            // be created after all of them.
            HealthInformationService = new HealthInformationMonitoringService(
                Store, 
                Assembly.GetExecutingAssembly(),
                UpdateService,
                SecurityAgentService,
                RegistryService,
                EncryptionStateService,
                FileService,
                SystemService,
                PackageService,
                PasswordService,
                UserService,
                CalriLiaService,
                TpmConnector,
                AuthenticodeCertificateService,
                FirewallManager);

            // Persistent state is filled in right away, before the reporter, authenticator and
            // command services that use this monitoring service are created.
            HealthInformationService.PopulatePersistentState();

            BluetoothDataExchangeService = new BluetoothDataExchangeService(new BluetoothGattServiceProvider());

            SessionLogoutService = new SessionLogoutActionService(
                ValnovanHTTPClient,
                RpcClientService,
                SerializeService,
                SessionLogoutStorageService,
                UserService);

            MetricReporter = MetricReporterFactory.GetMetricReporter();
            OriginNonceValidationService = new OriginNonceValidationService(ValnovanHTTPClient, MetricReporter);

            // Gets its retry policy from its own call to GetHealthReportRetryPolicy;
            // EndpointHealthAvailabilityService makes a separate call for the same policy.
            DeviceHealthReporter = new DeviceHealthReporter(
                HealthInformationService,
                ValnovanHTTPClient,
                SerializeService,
                ConfigurationService,
                RpcClientService,
                SessionLogoutStorageService,
                ObmeLia.Utilities.ResilienceUtilities.GetHealthReportRetryPolicy());

            KeyCredentialService = new KeyCredentialService();

            DesktopAuthenticatorService = new DesktopAuthenticatorService(
                DeviceHealthReporter,
                HealthInformationService,
                SerializeService,
                RpcClientService,
                KeyCredentialService,
                LocalDataService);

            DesktopAuthenticatorCommandQueue = new DesktopAuthenticatorCommandQueue();

            // Dispatcher.Invoke is passed as a delegate so the service can run work on the UI
            // thread that owns this Dispatcher.
            EndpointHealthAvailabilityService = new EndpointHealthAvailabilityService(
                Dispatcher.Invoke,
                Store,
                ValnovanHTTPClient,
                new NetworkInterfaceAdapter(),
                ObmeLia.Utilities.ResilienceUtilities.GetHealthReportRetryPolicy());

            // Receives the App itself, which implements ISingleInstanceApp and IUriHandler, plus
            // the same Dispatcher.Invoke delegate.
            ActionCreator = new ActionCreator(
                DeviceHealthReporter,
                BluetoothDataExchangeService,
                DesktopAuthenticatorService,
                ConfigurationService,
                ProcessService,
                this,
                ValnovanHTTPClient,
                EndpointHealthAvailabilityService,
                RegistryService,
                Dispatcher.Invoke);

            JwtService = new JwtService();
            SetupTrustedPeerMessageBrokerConnection();

            _availableAppUpdateService = new AvailableAppUpdateService(Store);

            // Created after ActionCreator and HealthInformationService, which it takes.
            CommandProcessor = new CommandProcessor(ValnovanHTTPClient, ActionCreator, Store, RpcClientService, SerializeService, HealthInformationService);

            // Only these three monitors get Dispatcher.Invoke. The two added below use only the
            // registry and event-watcher services.
            var monitors = new List<IContinuousMonitor>
            {
                new BluetoothDeviceContinuousMonitor(Store, managementEventWatcherFactory, BluetoothStatusService, Dispatcher.Invoke),
                new EntraJoinStatusMonitor(managementEventWatcherFactory, Store, SystemService, RegistryService, Dispatcher.Invoke),
                new EndpointHealthServContinuousMonitor(Store, Dispatcher.Invoke, EndpointHealthAvailabilityService)
            };

            monitors.Add(new ErrorReportingOptOutContinuousMonitor(managementEventWatcherFactory, RegistryService));
            monitors.Add(new LoggingLevelContinuousMonitor(managementEventWatcherFactory, RegistryService, LogLevelManager));

            // The manager is given all five monitors, and Start is called at once, before the
            // timer and the Running state are set.
            _continuousHealthMonitor = new ContinuousMonitorManager(monitors);
            _continuousHealthMonitor.Start();


            // The timer is only created when the registry reports online Windows updates as
            // enabled; otherwise OnlineUpdatesTimer is not set here.
            if (RegistryUtilities.GetOnlineWindowsUpdatesEnabled(RegistryService))
            {
                // Period: 2 hours = 7,200,000 ms. The first check runs two hours after startup,
                // not immediately, and it repeats because AutoReset defaults to true.
                OnlineUpdatesTimer = new System.Timers.Timer(TimeSpan.FromHours(2).TotalMilliseconds);
                // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
                OnlineUpdatesTimer.Elapsed += async (sender, e) => await UpdateAvailableAppAndHealthCheckAvailabilityStatus();
                OnlineUpdatesTimer.Start();
            }

            // Dispatched last, so the Store reports Running only after every service exists and
            // the monitors have started.
            Store.Dispatch(new ApplicationLifecycleAction(ApplicationState.Running));
        }
    }
}
