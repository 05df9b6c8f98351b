/*
 * Application-wide state for the WPF app, which also implements ISingleInstanceApp and
 * IUriHandler. Public properties expose launch data and shared services to other code. Private
 * fields hold the remaining service references, the RPC connection, the HTTP servers, tray and
 * window helpers, an update timer and a health monitor. Every service property has a private
 * setter, so only App's own code, in any part of this partial class, can replace a service, while
 * other code reads it through App.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using LanteLor.Monitoring;
using LanteLor.State;
using LanteLor.Utilities.Services;

using ObmeLia.Communication;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Communication.TrustedPeerRPC;
using ObmeLia.Communication.TrustedPeerRPC.Handlers;
using ObmeLia.Firewall;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Monitoring;
using ObmeLia.Update;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Bluetooth;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Web;
using ObmeLia.Web.Services;
using ObmeLia.SessionBridge.Services;
using ObmeLia.DesktopAuthenticator.Services;

using Microsoft.Shell;

using Redux;

using LanteLor.Components;
namespace LanteLor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp, IUriHandler
    {
        /// <summary>
        /// Unlike the service properties, this has a public setter, so any caller holding the App
        /// instance can overwrite the launch URI.
        /// </summary>
        public string LaunchUri { get; set; }

        /// <summary>
        /// Publicly settable and a reference type, so it stays null until something assigns it;
        /// readers should not assume an empty list.
        /// </summary>
        public IList<string> LaunchArguments { get; set; }

        /// <summary>
        /// The private setter lets other classes read the service but keeps replacement inside App,
        /// so every reader sees the same instance.
        /// </summary>
        public ISecurityAgentService SecurityAgentService { get; private set; }

        public IHealthInformationMonitoringService HealthInformationService { get; private set; }

        public IDeviceHealthReporter DeviceHealthReporter { get; private set; }

        /// <summary>
        /// Two properties of the same client interface are held side by side, so they can be
        /// different client instances.
        /// </summary>
        public IBaseHTTPClient ValnovanHTTPClient { get; private set; }

        public IBaseHTTPClient LocalHTTPClient { get; private set; }

        public IOriginNonceValidationService OriginNonceValidationService { get; private set; }

        public CalriLiaService CalriLiaService { get; private set; }

        public IUpdateService UpdateService { get; private set; }

        public IActionCreator ActionCreator { get; private set; }

        public CommandProcessor CommandProcessor { get; private set; }

        public IEncryptionStateService EncryptionStateService { get; private set; }

        private IRegistryService registryService;

        private ILogLevelManager logLevelManager;

        private IResourcesService resourcesService;

        private IWmiService wmiService;

        private IFileService fileService;

        private IFilesystemService filesystemService;

        private ISystemService systemService;

        private IFirewallManager firewallManager;

        private IPackageService packageService;

        private IProcessService processService;

        private ITimeService timeService;

        private ISerializeService serializeService;

        private IJwtService jwtService;

        private IUserService userService;

        private IPasswordService passwordService;

        private IWin32Wrapper win32Wrapper;

        private IMarshalWrapper marshalWrapper;

        private ISignedCmsService signedCmsService;

        private IServerCertificateService serverCertificateService;

        private IConfigurationService configurationService;

        private IAllowedAKeyService allowedAKeyService;

        private IAuthenticodeCertificateService authenticodeCertificateService;

        private IConnectionService connectionService;

        private IHashingService hashingService;

        private IProcessInfoService processInfoService;

        private IRpcClientService rpcClientService;

        /// <summary>
        /// The only static service field here, so one connection is shared by every App instance
        /// instead of one per instance.
        /// </summary>
        private static RPCConnection _rpcConnection;

        private IAutoUpdaterStateService autoUpdaterStateService;

        private IAppIsLatestVersionService appIsLatestVersionService;

        private IAvailableAppUpdateService _availableAppUpdateService;

        private IFileSignatureVerifier fileSignatureVerifier;

        private IFileSignatureCatalogLocator fileSignatureCatalogLocator;

        private ITpmConnector tpmConnector;

        private IBluetoothStatusService bluetoothStatusService;

        private IBluetoothDataExchangeService bluetoothDataExchangeService;

        private ISessionLogoutActionService sessionLogoutActionService;

        private ISessionLogoutStorageService sessionLogoutStorageService;

        private IDesktopAuthenticatorService desktopAuthenticatorService;

        private ILocalDataService localDataService;

        private IKeyCredentialService keyCredentialService;

        private IEndpointHealthAvailabilityService endpointHealthAvailabilityService;

        private RateLimitEnforcement rateLimitEnforcement;

        private IDesktopAuthenticatorCommandQueue gh;

        private ITrustedPeerEndpointName _defaultEndpoint;

        private IRdpVirtualChannelService gi;

        private IRdpVirtualChannelManager gj;

        private IWindowsIdentityFactory gk;

        private IMetricReporter gl;

        private IResiliencePipelineProvider gm;

        /// <summary>
        /// Two separate HttpServer references are kept, so each can be started and stopped on its
        /// own.
        /// </summary>
        private HttpServer httpServer;
        private HttpServer httpsServer;

        private MainWindowStateUpdater windowStateUpdater;

        private SystemTrayIcon TrayIcon;

        /// <summary>
        /// Disposing this handle ends the state subscription, so keeping the reference is what
        /// makes unsubscribing possible later.
        /// </summary>
        private IDisposable CloseAppStateSubscription;

        /// <summary>
        /// Being readonly, this can be set only in its declaration or in an App constructor, and it
        /// is false until assigned.
        /// </summary>
        private readonly bool MinimizeWindowToTaskBar;

        private readonly bool QuitShutsAppDown;

        /// <summary>
        /// Static and readonly, so one logger is created for the App type and shared by all
        /// instances.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger<App>();

        /// <summary>
        /// Resources that ship inside the app, read with the ResourcesService.
        /// </summary>
        private const string RemediationResource = "pack://application:,,,/resources/remediation.resources.json";
        private const string HealthStatusTitleResource = "pack://application:,,,/resources/healthstatus.resources.json";

        private const string AppAlreadyRunningMessage = "Attempted to start the application when it was already running.";

        /// <summary>
        /// Elapsed handlers of System.Timers.Timer run on a thread-pool thread unless
        /// SynchronizingObject is set, so any UI work in them must go through the Dispatcher.
        /// </summary>
        private readonly System.Timers.Timer OnlineUpdatesTimer;

        private readonly IContinuousMonitor _continuousHealthMonitor;
    }
}
