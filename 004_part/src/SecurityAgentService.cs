/*
 * Runs a Windows service that wires its object graph by hand at start-up, then serves requests
 * over an RPC host built on a named-pipe server. OnStart builds platform wrappers first and passes
 * them into higher-level services, loads three sets of agent definitions from embedded JSON, and
 * starts the continuous monitors, the RPC host and a pipe watchdog. Registration runs in the
 * background at the same time. The objects that OnStop needs are kept in fields, and OnStop
 * disposes or stops them in a fixed order. RunAsConsole runs the same start and stop path from a
 * console.
 */
using ObmeLia;
using ObmeLia.Communication;
using ObmeLia.Communication.Rpc;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Configuration;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Extensions;
using ObmeLia.Health;
using ObmeLia.Health.Agents;
using ObmeLia.Health.Agents.AiAgents;
using ObmeLia.Health.Agents.SecurityAgents;
using ObmeLia.Logging;
using ObmeLia.Monitoring;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Web;
using Polly;
using Redux;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using WelsaTra.Utilities.Services;

internal class SecurityAgentService : ServiceBase
{
    /// <summary>
    /// Composite format whose single placeholder takes a scheme or folder name. For example,
    /// "AiAgents" gives "CryptoService.Resources.AiAgents.agents.json", the name looked up among
    /// the assembly's manifest resources.
    /// </summary>
    private const string SecurityAgentsResourceName = "CryptoService.Resources.{0}.agents.json";
    private static readonly ILog Logger = LogManager.GetLogger<SecurityAgentService>();
    /// <summary>
    /// Created anew on each OnStart and handed to the RPC host. It is stored as a field, like the
    /// three fields below, so that objects built in OnStart can be reached from OnStop.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;
    private RpcServiceHost rpcServiceHost;
    private ContinuousMonitorManager continuousMonitorManager;
    private PipeHealthWatchdogMonitor pipeHealthWatchdogMonitor;

    public SecurityAgentService()
    {
        // ServiceBase uses this name to identify the service to the service control manager.
        ServiceName = "MeldeTor Device Health";
    }

    internal void RunAsConsole(string[] args)
    {
        // Uses the same OnStart and OnStop as the service manager does, so a console run exercises
        // the real start-up path, with the same arguments passed through.
        OnStart(args);
        // Debug code: this allows us to debug as a console application.
        //
        // Waits until enter is pressed, allowing developers to attach to the process using Microsoft Visual Studio or
        // miscellaneous debuggers (e.g. Performance Analyzer).
        Console.ReadLine();
        OnStop(); // Run this to stop our service after pressing enter
    }

    protected override void OnStart(string[] args)
    {
        Logger.Info("Starting MeldeTor Device Health service.");

        // The composition root begins here. Each object must be constructed before any object that
        // takes it as a constructor argument, so reordering these lines can leave a dependency
        // undeclared.
        cancellationTokenSource = new CancellationTokenSource();
        var win32Wrapper = new Win32Wrapper();
        var marshalWrapper = new MarshalWrapper();
        var signedCmsService = new SignedCmsService();
        var fileSignatureVerifier = new FileSignatureVerifier();
        var fileSignatureCatalogLocator = new FileSignatureCatalogLocator(win32Wrapper, marshalWrapper);
        var hashingService = new HashingService();
        var authenticodeCertificateService = new AuthenticodeCertificateService(win32Wrapper, marshalWrapper, signedCmsService, fileSignatureVerifier, fileSignatureCatalogLocator, hashingService);
        var processService = new ProcessService();
        var registryService = new RegistryService();
        var localDataService = new LocalDataService(registryService);
        var windowsIdentityFactory = new WindowsIdentityFactory();
        var userService = new UserService(processService, localDataService, win32Wrapper, marshalWrapper, windowsIdentityFactory, registryService);
        var processInfoService = new ProcessInfoService(processService, registryService, userService, win32Wrapper, marshalWrapper);
        var filesystemService = new FilesystemService();
        var wmiService = new WmiService();
        var userConsentVerifier = new UserConsentVerifierWrapper();
        var systemService = new SystemService(marshalWrapper, win32Wrapper, wmiService, processService, userConsentVerifier);
        var namedPipeConnectionFactory = new NamedPipeConnectionFactory();
        // The pipe server receives the certificate, process and system services along with a
        // security rule, and is the transport that rpcConnectionFactory wraps below.
        var serviceAccessPipe = new NamedPipeServerService(
            namedPipeConnectionFactory,
            authenticodeCertificateService,
            filesystemService,
            processInfoService,
            processService,
            systemService,
            win32Wrapper,
            NamedPipeSecurityRule.LocalReadWriteAuthUsersPrivilegedInstances);
        var serializeService = new SerializeService();
        // Connections to the pipe server are created through a retry policy from
        // ResilienceUtilities rather than being attempted only once.
        var rpcConnectionFactory = new RpcConnectionFactory(serviceAccessPipe, serializeService, ResilienceUtilities.GetRpcConnectionRetryPolicy());
        // A second FilesystemService instance, used only by the key storage and by
        // RegisterService, not by the pipe server.
        var originalFilesystemService = new FilesystemService();
        var tpmConnector = new TpmConnector();
        var autoUpdaterStateService = new AutoUpdaterStateService(systemService);
        var configurationService = new ConfigurationService(processService, registryService, autoUpdaterStateService);
        // A subfolder of the machine-wide application data folder. The same path is passed to
        // RegisterService later, so key storage and registration work in one directory.
        var storagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Meldetor");
        var stateStore = new PersistentStateStore(new KeyStorageService(storagePath, originalFilesystemService), LogManager.GetLogger<PersistentStateStore>());
        var tpmService = new TpmService(configurationService, localDataService, stateStore);
        var softwareEncryptionService = new SoftwareEncryptionService();
        var registrationService = new RegistrationService(tpmConnector, tpmService, stateStore, new ECDsaConnector(), hashingService, softwareEncryptionService);
        var sessionLogoutStorageService = new SessionLogoutStorageService(configurationService);
        // The signing and encryption key providers share one TPM connector, TPM service and state
        // store with the registration service.
        var desktopAuthenticatorSigningService = new RemoteKeyProvider(tpmConnector, tpmService, stateStore, softwareEncryptionService);
        var desktopAuthenticatorEncryptionService = new LocalKeyProvider(tpmConnector, tpmService, stateStore, softwareEncryptionService);
        var serviceController = new ServiceControllerAdapter();
        var securityAgentScanner = GetSecurityAgentScanner(serviceController, registryService, processService, systemService, wmiService);
        var fileService = new FileService();
        var resourcesService = new ResourcesService();
        // A single downloader, with one retry policy and one hashing service, is shared by all
        // three definition managers built below.
        var securityAgentDefinitionDownloader = new AgentDefinitionDownloader(CreateValnovanHTTPClient(serializeService, authenticodeCertificateService, processInfoService, processService, resourcesService), ResilienceUtilities.GetSecurityAgentDefinitionsRetryPolicy(), hashingService);
        // Loading from the embedded resource runs synchronously here. Any exception from reading
        // or parsing the JSON propagates out of OnStart, unlike the scanner, which has a fallback.
        var windowsSecurityAgentDefinitionManager = GetAgentDefinitionManager( // GetWindowsSecAgentDefManager
            securityAgentDefinitionDownloader,
            string.Format(SecurityAgentsResourceName, Scheme.Valnovan),
            new WindowsSecurityAgentConfigService(resourcesService, serializeService),
            (downloader, configService, definitions) => new WindowsSecurityAgentDefinitionManager(downloader, configService, definitions));
        // Uses the same manager type as the security definitions, but with the management scheme's
        // resource and its own config service.
        var windowsManagementAgentDefinitionManager = GetAgentDefinitionManager( // GetWindowsMgmtAgentDefManager
            securityAgentDefinitionDownloader,
            string.Format(SecurityAgentsResourceName, Scheme.WindowsManagement),
            new WindowsManagementAgentConfigService(resourcesService, serializeService),
            (downloader, configService, definitions) => new WindowsSecurityAgentDefinitionManager(downloader, configService, definitions));
        var aiAgentService = new AiAgentService(new AiAgentDetectionStrategyFactory(new PackageService(), processService, fileService, filesystemService, userService), new ProcessFactory());
        var aiAgentDefinitionManager = GetAgentDefinitionManager(
           securityAgentDefinitionDownloader,
           string.Format(SecurityAgentsResourceName, "AiAgents"),
           new AiAgentConfigService(resourcesService),
           (downloader, configService, definitions) => new AiAgentDefinitionManager(downloader, configService, definitions));
        var managementEventWatcherFactory = new ManagementEventWatcherFactory();
        var nLogLogLevelManager = new NLogLogLevelManager();
        var continuousMonitors = new List<IContinuousMonitor>
        {
            new LoggingLevelContinuousMonitor(
                managementEventWatcherFactory,
                registryService,
                nLogLogLevelManager)
        };

        // A single store instance is passed both to EncryptionStatusMonitor and to
        // EncryptionStatusService; together with the shared encryptionStateService, it is what
        // connects the two.
        var store = new Store<AppState>(reducer: AppReducer.ReduceAppState, initialState: new AppState());
        var encryptionStateService = new WmiEncryptionStateService(wmiService, 30_000 /* 30 seconds */);
        var encryptionStatusMonitor = new EncryptionStatusMonitor(
                       encryptionStateService,
                       store,
                       managementEventWatcherFactory);
        continuousMonitors.Add(encryptionStatusMonitor);
        
        // The monitors are started before the RPC host, so they are already running when the first
        // request can arrive.
        continuousMonitorManager = new ContinuousMonitorManager(continuousMonitors);
        continuousMonitorManager.Start();

        var continuousMonitorHealthService = new EncryptionStatusService(store, encryptionStateService);

        rpcServiceHost = new RpcServiceHost(
            rpcConnectionFactory,
            cancellationTokenSource,
            registrationService,
            sessionLogoutStorageService,
            desktopAuthenticatorSigningService,
            desktopAuthenticatorEncryptionService,
            systemService,
            serviceController,
            wmiService,
            registryService,
            securityAgentScanner,
            windowsSecurityAgentDefinitionManager,
            windowsManagementAgentDefinitionManager,
            aiAgentService,
            aiAgentDefinitionManager,
            continuousMonitorHealthService,
            configurationService);
        // Called before rpcServiceHost.Start, but the work runs on the thread pool. Registration
        // may still be in progress after the host has started, and a failure there does not stop
        // start-up.
        RegisterService(registrationService, stateStore, originalFilesystemService, storagePath);
        rpcServiceHost.Start();

        // Named pipe health watchdog. Detects a dead/non-responsive service host pipe
        // and exits the process so the service manager restarts it.
        var pipeHealthProbe = new NamedPipeHealthProbe(namedPipeConnectionFactory, serializeService);
        // FatalActionExitHandler receives the action the watchdog takes on a dead pipe, and
        // TimerAdapter drives its probing.
        pipeHealthWatchdogMonitor = new PipeHealthWatchdogMonitor(pipeHealthProbe, new FatalActionExitHandler(), new TimerAdapter());
        pipeHealthWatchdogMonitor.Start();

        Logger.Info("MeldeTor Device Health service started.");
    }

    protected override void OnStop()
    {
        Logger.Info("Stopping MeldeTor Device Health service.");
        // The watchdog is disposed before the RPC host stops, so it is not left probing a pipe
        // that is being shut down. The null-conditional calls tolerate an OnStart that failed
        // before these fields were assigned.
        pipeHealthWatchdogMonitor?.Dispose();
        rpcServiceHost.Stop();
        continuousMonitorManager?.Dispose();
        Logger.Info("MeldeTor Device Health service stopped.");
    }

    private void RegisterService(IRegistrationService registrationService, IKeyStorageService stateStore, IFilesystemService filesystemService, string storagePath)
    {
        // Task.Run(Action) returns Task rather than Task<TResult>
        Task.Run(() =>
        {
            try
            {
                var registrationHandler =
                    new RegistrationHandler(registrationService, stateStore, filesystemService);
                // Receives the same storage path that backs the key store built in OnStart.
                registrationHandler.PerformInitializationRegistration(storagePath);
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred updating/registering windows service.", e);
            }
        });
    }

    private IBaseHTTPClient CreateValnovanHTTPClient(
        ISerializeService serializeService,
        IAuthenticodeCertificateService certificateService,
        IProcessInfoService processInfoService,
        IProcessService processService,
        IResourcesService resourcesService)
    {
        ServerCertificateValidator serverCertificateService;
        // The server certificate validator is built from CA certificates loaded from embedded
        // resources rather than from the machine's trust store alone.
        serverCertificateService = new ServerCertificateValidator(resourcesService.LoadPinnedCaCertificatesFromResources());

        var connectionService = new ConnectionService();
        // Process-wide ServicePointManager setting, which applies to service points created after
        // it is set. A value of 0 drops idle HTTP connections immediately instead of keeping them
        // for reuse.
        ServicePointManager.MaxServicePointIdleTime = 0;

        var distributedRateLimitEnforcement = new RateLimitEnforcement(
                new DateTimeProvider(),
                240,
                60);

        return new ValnovanHTTPClient(
            serializeService,
            serverCertificateService,
            certificateService,
            connectionService,
            processInfoService,
            processService,
            distributedRateLimitEnforcement);
    }

    private ISecurityAgentScanner<WindowsSecurityAgentDefinition> GetSecurityAgentScanner(
        IServiceController serviceController,
        IRegistryService registryService,
        IProcessService processService,
        ISystemService systemService,
        IWmiService wmiService)
    {
        // Building the version map and the scanner happens inside one try, so a failure anywhere,
        // including a duplicate key in the version map, yields the empty scanner and start-up
        // continues.
        try
        {
            var qualysManifestVersionsService = new QualysManifestVersionsService(new SqliteDbService());
            var windowsVersionsRetrieverMap = GetWindowsVersionsRetrieverMap(registryService, wmiService, qualysManifestVersionsService);
            // Server and desktop scanners take different constructor arguments. Only the desktop
            // scanner receives wmiService directly, while the server scanner gets it only through
            // the version retrievers.
            if (systemService.IsWindowsServer())
            {
                return new WindowsServerSecurityAgentScanner(serviceController, registryService, processService, systemService, windowsVersionsRetrieverMap);
            }

            return new WindowsDesktopSecurityAgentScanner(wmiService, registryService, serviceController, processService, systemService, windowsVersionsRetrieverMap);
        }
        catch (Exception ex)
        {
            Logger.ErrorAndReport("Exception occurred initializing security agent scanner.", ex);
            // The empty scanner keeps the RPC host's dependency non-null when construction fails,
            // and the error is both logged and reported.
            return new EmptySecurityAgentScanner<WindowsSecurityAgentDefinition>();
        }
    }

    /// <summary>
    /// Generic over the definition type, so the three managers built in OnStart share one load path
    /// and differ only in resource name, config service and factory delegate.
    /// </summary>
    private IAgentDefinitionManager<T> GetAgentDefinitionManager<T>(
        IAgentDefinitionDownloader agentDefinitionDownloader,
        string agentResourceName,
        IAgentConfigService<T> agentConfigService,
        Func<IAgentDefinitionDownloader, IAgentConfigService<T>, IEnumerable<T>, IAgentDefinitionManager<T>> agentDefinitionManagerFactory)
        where T : class
    {
        string agentJson;

        // GetManifestResourceStream returns null for a missing resource name, and the StreamReader
        // constructor then throws ArgumentNullException, which reaches OnStart.
        using (var agentJsonStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(agentResourceName))
        using (var agentJsonStreamReader = new StreamReader(agentJsonStream, System.Text.Encoding.UTF8))
        {
            // The reader decodes the resource as UTF-8 and drops a leading byte order mark if one
            // is present.
            agentJson = agentJsonStreamReader.ReadToEnd();
        }
        // Re-encoding with Encoding.UTF8.GetBytes emits no byte order mark, so LoadFromBytes
        // receives the JSON bytes without one.
        var agentDefinitions = agentConfigService.LoadFromBytes(System.Text.Encoding.UTF8.GetBytes(agentJson));
        // The factory receives the same downloader and config service that were used to load the
        // definitions, so the manager can reload with matching settings.
        return agentDefinitionManagerFactory(agentDefinitionDownloader, agentConfigService, agentDefinitions);
    }

    private IDictionary<string, IWindowsVersionsRetriever> GetWindowsVersionsRetrieverMap(IRegistryService registryService, IWmiService wmiService, IQualysManifestVersionsService qualysManifestVersionsService)
    {
        // Each key is an AgentDefinition constant used to look up how versions are read for an
        // agent. The collection initializer calls Add, which throws ArgumentException if two
        // constants are equal; in GetSecurityAgentScanner, that is caught and yields the empty
        // scanner.
        return new Dictionary<string, IWindowsVersionsRetriever>()
            {
                {
                    AgentDefinition.WindowsDefenderVersions,
                    new WindowsDefenderVersionsRetriever(registryService, wmiService)
                },
                {
                    AgentDefinition.RegistryVersions,
                    new RegistryVersionsRetriever(registryService)
                },
                {
                    AgentDefinition.QualysCloudAgentVersions,
                    new QualysCloudAgentVersionsRetriever(registryService, qualysManifestVersionsService)
                },
            };
    }
}
