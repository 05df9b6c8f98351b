using Common.Logging;
using Microsoft.Shell;
using Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using LanteLor.Components;
using LanteLor.Models;
using LanteLor.Pages;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.Configuration;
using ObmeLia.Health;
using ObmeLia.Toast;
using ObmeLia.Update;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.WiFi;
using ObmeLia.Web;
using ObmeLia.WinSparkle;
using DHLConstants = ObmeLia.Configuration.Constants;

namespace LanteLor {
    public partial class App : Application, ISingleInstanceApp, IUriHandler {

        /// <summary>
        /// All UI state flows through this store. AppStateReducer.Execute produces each new
        /// AppState, starting from an empty AppState.
        /// </summary>
        public IStore<AppState> Store { get; } =
            new Store<AppState>(
                AppStateReducer.Execute,
                new AppState()
            );

        private static readonly ILog logger = LogManager.GetLogger<App>();

        private HttpServer httpServer = null;
        private HttpServer httpsServer = null;
        private MainWindowStateUpdater windowStateUpdater;
        private SystemTrayIcon TrayIcon;
        private IDisposable TrayIconStateSubscription;

        private bool MinimizeWindowToTaskBar = false;
        private bool QuitShutsAppDown = false;
        private HealthCheckUiData MockHealthCheckUiData = null;
        private System.Timers.Timer OnlineUpdatesTimer;
        private System.Timers.Timer SilentUpdateCheckTimer;
        private WiFiScanner WiFiScanner;

        public string LaunchUri { get; set; }
        public IList<string> LaunchArguments { get; set; }
        public ISecurityAgentScanner SecurityAgentScanner { get; private set; }
        public IHealthInformationService HealthInformationService { get; private set; }
        public IDeviceHealthReporter DeviceHealthReporter { get; private set; }
        public IBaseHTTPClient ValnovanHTTPClient { get; private set; }
        public IBaseHTTPClient LocalHTTPClient { get; private set; }
        public CalriLiaService CalriLiaService { get; private set; }
        public IUpdateService UpdateService { get; private set; }
        public IActionCreator ActionCreator { get; private set; }
        public CommandProcessor CommandProcessor { get; private set; }
        public ToastService ToastService { get; private set; }
        public static IToastNotificationWrapper ToastNotificationWrapper { get; private set; }
        public IEncryptionStateService EncryptionStateService { get; private set; }
        public IRegistryService RegistryService { get; private set; }
        public IResourcesService ResourcesService { get; private set; }
        public IWmiService WmiService { get; private set; }
        public IFileService FileService { get; private set; }
        public ISystemService SystemService { get; private set; }
        public IPackageService PackageService { get; private set; }
        public IProcessService ProcessService { get; private set; }
        public ITimeService TimeService { get; private set; }
        public ISerializeService SerializeService { get; private set; }
        public ISparkleService SparkleService { get; private set; }
        public IUserService UserService { get; private set; }
        public IPasswordPresenceCache PasswordPresenceCache { get; private set; }
        public IPasswordService PasswordService { get; private set; }
        public IWin32Wrapper DllImportWrapper { get; private set; }
        public IMarshalWrapper MarshalWrapper { get; private set; }
        public ISignedCmsService SignedCmsService { get; private set; }
        public IServerCertificateService ServerCertificateService { get; private set; }
        public IConfigurationService ConfigurationService { get; private set; }
        public IAuthenticodeCertificateService AuthenticodeCertificateService { get; private set; }
        public IConnectionService ConnectionService { get; private set; }
        public IHealthDataCache HealthDataCache { get; private set; }
        public IWiFiService WiFiService { get; private set; }
        public IHashingService HashingService { get; private set; }
        public IProcessInfoService ProcessInfoService { get; private set; }

        public App(string launchUri) {
            LaunchUri = launchUri;

            // Upgrade user settings from app.config here, or NLog won't receive the VerboseLogging setting
            MigrateUserSettings();

            // Configures NLog verbose logging programmatically
            NLogLogLevel.SetVerboseLogging(LanteLor.Properties.Settings.Default.VerboseLogging);

            FileService = new FileService();
            SerializeService = new SerializeService();
            ResourcesService = new ResourcesService(FileService);
            // The pinned CA thumbprints are loaded before any HTTP client is built, because
            // ServerCertificateService needs them for ValnovanHTTPClient.
            HashSet<string> pinnedCaCertificateThumbprints = ResourcesService.LoadPinnedCaCertificatesFromResources();

            try
            {
                var remediationResources = RemediationResources.LoadFromResource(new Uri("pack://application:,,,/resources/remediation.resources.json"), FileService, SerializeService);
                if (remediationResources != null)
                {
                    Store.Dispatch(new SetRemediationResourcesAction(remediationResources));
                }
            }
            catch(Exception ex)
            {
                // Failure here is only logged. The store then keeps its default remediation
                // resources, and a null result is not dispatched.
                logger.Error("Unable to load remediation resources from executable, a compile time error has occurred.", ex);
                // This can't happen since the remediation resource is defined in the LanteLor application itself.
            }

            try
            {
                var healthStatusResources = new HealthStatusResources();
                healthStatusResources.LoadFromResource(new Uri("pack://application:,,,/resources/healthstatus.resources.json"), FileService, SerializeService);
                Store.Dispatch(new SetHealthStatusResourcesAction(healthStatusResources));
            }
            catch (Exception ex)
            {
                logger.Error("Unable to load health status resources from executable, a compile time error has occurred.", ex);
                // This can't happen since the health status resource is defined in the LanteLor application itself.
            }

            // This starts as an empty dictionary, so if loading fails the scanner gets an empty
            // mapping rather than null.
            Dictionary<string, SecurityAgentLabelMapping> securityAgentMapping = new Dictionary<string, SecurityAgentLabelMapping>();
            try
            {
                securityAgentMapping = SecurityAgentResources.LoadFromResource(new Uri("pack://application:,,,/resources/security.agents.json"), FileService, SerializeService);
            }
            catch (Exception ex)
            {
                logger.Error("Unable to load security agents from executable, a compile time error has occurred.", ex);
                // This can't happen since the securityAgentMapping resource is defined in the LanteLor application itself.
            }

            logger.Info("application started successfully, loading dependencies");
            ServerCertificateService = new ServerCertificateService(pinnedCaCertificateThumbprints);
            UpdateService = new UpdateService(new UpdateApi());
            ConnectionService = new ConnectionService();
            ProcessInfoService = new ProcessInfoService();
            ProcessService = new ProcessService();
            DllImportWrapper = new Win32Wrapper();
            MarshalWrapper = new MarshalWrapper();
            SignedCmsService = new SignedCmsService();
            AuthenticodeCertificateService = new AuthenticodeCertificateService(DllImportWrapper, MarshalWrapper, SignedCmsService);
            // Ensures DNS is respected when handling new connections
            System.Net.ServicePointManager.MaxServicePointIdleTime = 0;
            ValnovanHTTPClient = new ValnovanHTTPClient(SerializeService, ServerCertificateService, AuthenticodeCertificateService, 
                                                ConnectionService, ProcessInfoService, ProcessService);
            LocalHTTPClient = new LocalHTTPClient(SerializeService, AuthenticodeCertificateService, ConnectionService, 
                                                    ProcessInfoService, ProcessService);
            CalriLiaService = new CalriLiaService(LocalHTTPClient, DHLConstants.CalriLia.HttpListenerPortRange);
            RegistryService = new RegistryService();
            WmiService = new WmiService();
            SystemService = new SystemService();
            PackageService = new PackageService();
            TimeService = new TimeService();
            DllImportWrapper = new Win32Wrapper();
            MarshalWrapper = new MarshalWrapper();
            SparkleService = new SparkleService(new WinSparkleClient(), RegistryService);
            SecurityAgentScanner = new SecurityAgentScanner(WmiService, RegistryService, securityAgentMapping);
            EncryptionStateService = new EncryptionStateService();
            UserService = new UserService(ProcessService, RegistryService, null, null);
            PasswordPresenceCache = new PasswordPresenceCache(UserService);
            PasswordService = new PasswordService(UserService, PasswordPresenceCache);
            ConfigurationService = new ConfigurationService(ProcessService, RegistryService);
            HealthDataCache = new HealthDataCache();
            HashingService = new HashingService();
            HealthInformationService = new HealthInformationService(Assembly.GetExecutingAssembly(), UpdateService,
                                                                    SecurityAgentScanner, RegistryService, WmiService,
                                                                    EncryptionStateService, FileService, SystemService, 
                                                                    PackageService, PasswordService, UserService, HealthDataCache,
                                                                    (ICalriLiaHealthReporter)CalriLiaService);
            ToastNotificationWrapper = new ToastNotificationWrapper();
            ToastService = new ToastService(ToastNotificationWrapper, ProcessService);
            DeviceHealthReporter = new DeviceHealthReporter(HealthInformationService, ValnovanHTTPClient,
                                                            SerializeService, ConfigurationService);
            ActionCreator = new ActionCreator(DeviceHealthReporter, ToastService);
            CommandProcessor = new CommandProcessor(ValnovanHTTPClient, ActionCreator, Store, EncryptionStateService);

            // The online updates timer is created only when the registry enables online Windows
            // updates. Otherwise the field stays null, which is why Application_Exit disposes it
            // with ?.
            if (RegistryUtilities.GetOnlineWindowsUpdatesEnabled(RegistryService))
            {
                // new Timer with a 2 hour interval
                OnlineUpdatesTimer = new System.Timers.Timer(2 * (60 * 60 * 1000));
                // System.Timers.Timer raises Elapsed on a thread-pool thread, and an async void
                // handler like this one can overlap the next tick if a check runs longer than the
                // interval.
                OnlineUpdatesTimer.Elapsed += async (object sender, System.Timers.ElapsedEventArgs e) => await HandleOnlineUpdatesTimer();
                OnlineUpdatesTimer.Start();
            }

            // new Timer with a 1 houre interval for checking Sparkle updates silently
            SilentUpdateCheckTimer = new System.Timers.Timer(1 * (60 * 60 * 1000));
            SilentUpdateCheckTimer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) => HandleSilentUpdateCheckTimer();
            SilentUpdateCheckTimer.Start();

            // The salt is obtained before the scanner is built and passed to WiFiScanner.
            // WiFiService is given a HashingService.
            string salt = UserService.GetAndStoreSalt();
            WiFiService = new WiFiService(HashingService);
            WiFiScanner = new WiFiScanner(salt, WiFiService, HealthDataCache, new TimerAdapter());
            // Background Wi-Fi scanning starts in the constructor, before the WPF application
            // runs. Application_Exit stops it.
            WiFiScanner.StartBackgroundScan();
        }

        [STAThread]
        public static void Main(string[] args) {
            // Only the first instance builds App. A second launch shows a toast and exits, and
            // SingleInstance forwards its arguments to the running instance through
            // SignalExternalCommandLineArgs.
            if (!SingleInstance<App>.InitializeAsFirstInstance("LanteLor")) {
                ToastService toastService = new ToastService(new ToastNotificationWrapper(), new ProcessService());
                toastService.ToastGenericRequest(
                        "AppRunningGroup",
                        "AlreadyRunningTag",
                        "LanteLor Application is Running",
                        "The LanteLor application is running."
                );
                logger.Info("Attempted to start the application when it was already running.");
                return;
            }

            string uri = "";
            // A single argument that does not start with "--" is treated as a launch URI. Zero
            // arguments, several arguments or a switch leave the URI empty, and
            // Application_Startup then skips URI handling.
            if (args.Length > 0 && args.Length == 1 && !args[0].StartsWith("--")) {
                uri = args[0];
            }

            App app = new App(uri);

            if(app.ProcessService.IsAdministrator())
            {
                logger.Info("Application is currently running as administrator");
            }
            app.InitializeComponent();
            app.Run();

            SingleInstance<App>.Cleanup();
        }

        public Task<bool> HandleUri(Uri uri, Dictionary<string, string> additionalParams = null)
        {
            bool success = true;
            logger.Debug(String.Format("processing uri string: {0}", uri));

            try
            {
                ICommand launchCommand = CommandParser.ParseUriString(uri, additionalParams);
                if (launchCommand != null)
                {
                    if(launchCommand is HealthReportCommand)
                    {
                        // Health report commands run on a thread-pool thread so a slow report
                        // never blocks the UI dispatcher. The task is not awaited, so its failures
                        // never reach this method's catch block and do not change the returned
                        // result.
                        Task.Run(async () => await ProcessCommand(launchCommand));
                    }
                    else
                    {
                        // Every other command is marshalled onto the UI thread because it may
                        // dispatch to the store and touch the main window. Dispatcher.Invoke only
                        // waits for the async lambda to reach its first await, not for the command
                        // to finish.
                        Dispatcher.Invoke(async () => await ProcessCommand(launchCommand));
                    }
                }
                else
                {
                    logger.Warn("Command type not handled: " + uri.Host);
                    success = false;
                }
            }
            catch(Exception ex)
            {
                logger.Error("exception encountered while handling uri arguments", ex);
                success = false;
            }

            // The result only reports whether the URI parsed into a known command. It never
            // reflects whether the command itself later succeeded.
            return Task.FromResult(success);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string appName = HealthInformationService.GetApplicationName();
            string appVersion = HealthInformationService.GetApplicationVersion();

            logger.Info("Starting application with version " +  appVersion);
            IWindowsVersion windowsVersion = RegistryUtilities.GetWindowsVersion(SystemService, RegistryService);
            string osVersion = SystemService.RetrieveOperatingSystemCaption(WmiService);
            logger.Info("Windows version " + osVersion + " " + windowsVersion.ToString());
            Store.Dispatch(new ApplicationNameAction(appName));
            Store.Dispatch(new ApplicationVersionAction(appVersion));

            MainWindow mainWindow = new MainWindow(ActionCreator, 
                                                   RegistryService, 
                                                   ProcessService, 
                                                   TimeService, 
                                                   SparkleService, 
                                                   FileService,
                                                   SystemService);
            windowStateUpdater = new MainWindowStateUpdater(mainWindow);
            // The window starts minimized. It is shown only when MinimizeWindowToTaskBar is set.
            windowStateUpdater.MinimizeWindow(false);
            mainWindow.StateChanged += MainWindow_StateChanged;
            mainWindow.Deactivated += MainWindow_Deactivated;
            mainWindow.Closing += MainWindow_Closing;

            TrayIcon = new SystemTrayIcon(appName, windowStateUpdater, RegistryService);

            // The tray icon refreshes only when the pair of update flag and health state changes.
            // Repeated dispatches that leave both values equal are filtered out.
            TrayIconStateSubscription = Store.DistinctUntilChanged(state => new {
                state.ApplicationUpdateAvailable,
                state.HealthState
            }).Subscribe(state => {
                TrayIcon.ChangeIconDueToUpdates(state.ApplicationUpdateAvailable);
            });

            InitializeSparkle();
            // The HTTPS listener is started before the plain HTTP one. Each start is independent,
            // so one failing does not stop the other.
            CreateHttpsServer();
            CreateHttpServer();

            if (MinimizeWindowToTaskBar)
            {
                mainWindow.Show();
            }

            if (!String.IsNullOrEmpty(LaunchUri))
            {
                // The launch URI is handled only after the window, tray icon and listeners exist,
                // because commands may navigate the window.
                HandleUri(LaunchUri);
            }

            // The flag is cleared and saved last, after InitializeSparkle has read it.
            if (LanteLor.Properties.Settings.Default.IsFirstRun)
            {
                logger.Debug("recording the first run of the application");
                LanteLor.Properties.Settings.Default.IsFirstRun = false;
                LanteLor.Properties.Settings.Default.Save();
            }
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e) {
            /*
             * OnSessionEnding fires before Application_Exit.
             * This disables the dialog asking for confirmation
             * if the user tries to log off while the app is running.
             */
            base.OnSessionEnding(e);
            // Unhooking Exit here means Application_Exit does not run once a logoff or shutdown
            // has begun, so the timers, tray icon, Sparkle, listeners and Wi-Fi scanner are not
            // torn down in that case. Move any cleanup that must survive a session end somewhere
            // other than Application_Exit.
            Exit -= Application_Exit;
        }

        /// <summary>
        /// All teardown shares one try block, so an exception in one step skips the remaining
        /// steps. The error is only logged.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e) {
            try {
                OnlineUpdatesTimer?.Dispose();
                TrayIconStateSubscription.Dispose();
                TrayIcon.DestroyNotificationIcon();
                CleanupSparkle();
                CleanupHttpsServer();
                CleanupHttpServer();
                WiFiScanner.Stop();
            }
            catch (Exception ex) {
                logger?.Error("Failed to properly shut down the app.", ex);
            }
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            WindowState? currentState = windowStateUpdater.GetCurrentState();
            if(currentState == WindowState.Minimized)
            {
                windowStateUpdater.MinimizeWindow(MinimizeWindowToTaskBar);
            }
        }

        /// <summary>
        /// Losing focus closes any open flyout.
        /// </summary>
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            windowStateUpdater.HideFlyout();
        }

        /// <summary>
        /// When QuitShutsAppDown is false, closing the window is cancelled and the window is
        /// minimized, so the app keeps running in the tray.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(!QuitShutsAppDown)
            {
                e.Cancel = true; // Avoid closing the window and all the user controls inside it.
                windowStateUpdater.MinimizeWindow(MinimizeWindowToTaskBar);
            }
        }

        // requires sparkle resources in the directory that LanteLor.exe is located in
        protected void InitializeSparkle() {
            logger.Debug("initializing Sparkle update engine");
            // The key is loaded as a pack resource embedded in the application. If loading fails,
            // Sparkle is never initialized, and updates stay off for this run.
            string resourceLocation = "resources/sparkle/sparkle.ecdsa.release.pub.pem";
            byte[] certificate = null;
            try
            {
                certificate = FileService.LoadResourceFromApplication(new Uri("pack://application:,,,/" + resourceLocation));
            }
            catch( Exception ex )
            {
                logger.Error("Error: could not obtain the update signature verification key, cannot update the application", ex);
            }

            if ( certificate != null )
            {
                logger.Debug("setting Sparkle encryption keys and appcast url [https://updates.example/appcast-v2-windows-latest.xml]");
                // Encoding.Default is the system ANSI code page. The PEM text is ASCII, so the
                // decoding does not depend on that code page.
                string ecdsaPublicKey = System.Text.Encoding.Default.GetString(certificate);
                SparkleService.SetECDSAPubPem(ecdsaPublicKey);
                string appcastUrl = "https://updates.example/appcast-v2-windows-latest.xml";
                SparkleService.SetAppcastUrl(appcastUrl);

                // IsFirstRun is still true here because Application_Startup clears it only after
                // InitializeSparkle runs. Moving that reset earlier would skip the default update
                // settings.
                if (LanteLor.Properties.Settings.Default.IsFirstRun)
                {
                    logger.Info("detected first application run, checking if automatic updates have already been disabled");
                    if (!RegistryUtilities.GetUpdatesExplicitlyDisabled(RegistryService))
                    {
                        logger.Info("automatic updates have not been disabled. setting automatic check for updates to weekly");
                        SparkleService.SetAutomaticCheckForUpdates(1);
                        // 604800 seconds = 7 * 24 * 60 * 60, which is one week. These defaults are
                        // set only on the first run, and only if the registry has not explicitly
                        // disabled updates.
                        SparkleService.SetUpdateCheckInterval(604800);
                    }
                    else
                    {
                        logger.Info("automatic updates have been disabled by registry key");
                    }
                }
                // The key, the appcast URL and any defaults must be set before InitializeSparkle.
                SparkleService.InitializeSparkle();
            }
        }

        protected void CleanupSparkle() {
           logger.Debug("taking Sparkle down");
           SparkleService.CleanupSparkle();
        }

        /// <summary>
        /// Listener failures are logged and the field is left null, so the app keeps running
        /// without that listener. The cleanup methods check for null.
        /// </summary>
        protected void CreateHttpsServer()
        {
            try {
                httpsServer = new HttpServer(this, "https://127.0.0.1", DHLConstants.HttpsListenerPortRange, AuthenticodeCertificateService, ConnectionService, ProcessService, ProcessInfoService);
                httpsServer.Start();
            } catch(Exception ex)
            {
                logger.Error("Error starting HttpsServer", ex);
                httpsServer = null;
            }
        }

        protected void CreateHttpServer()
        {
            try {
                httpServer = new HttpServer(this, "http://127.0.0.1", DHLConstants.HttpListenerPortRange, AuthenticodeCertificateService, ConnectionService, ProcessService, ProcessInfoService);
                httpServer.Start();
            } catch (Exception ex)
            {
                logger.Error("Error starting HttpServer", ex);
                httpServer = null;
            }
        }

        protected void CleanupHttpsServer()
        {
            if (httpsServer != null)
            {
                httpsServer.Stop();
            }
        }

        protected void CleanupHttpServer()
        {
            if (httpServer != null)
            {
                httpServer.Stop();
            }
        }

        /// <summary>
        /// A null string or a malformed URI string is logged and returns null. Callers must check
        /// for null.
        /// </summary>
        protected Uri CreateUriAndReportErrors(string uri)
        {
            try
            {
                return new Uri(uri);
            }
            catch (ArgumentNullException e)
            {
                logger.Error("error: cannot handle null uris from launch", e);
            }
            catch (UriFormatException ufe)
            {
                logger.Error("exception occurred while processing launch uri", ufe);
            }
            return null;
        }

        protected async Task ProcessCommand(ICommand command)
        {
            var actionUpdateFromCommand = await CommandProcessor.ProcessCommand(command);
            if (actionUpdateFromCommand != null)
            {
                // The window is shown only after the dispatch completes, so the ActionRequired
                // page renders the state produced by the StatusCommand.
                await Store.Dispatch(actionUpdateFromCommand);
                // after the action has processed we need to display the window for StatusCommands
                if (command is StatusCommand)
                {
                    windowStateUpdater.ShowWindow();
                    windowStateUpdater.SetNavigation(new ActionRequired(Store, ActionCreator));
                    windowStateUpdater.BringWindowToFront();
                }
            }
            // Unlike StatusCommand, the alert page is shown even when CommandProcessor returns no
            // action.
            if (command is CalriLiaAlertCommand)
            {
                CalriLiaAlertCommand calriLiaAlertCommand = command as CalriLiaAlertCommand;
                windowStateUpdater.ShowWindow();
                windowStateUpdater.SetNavigation(new CalriLiaAlert(Store, 
                                                                     ActionCreator, 
                                                                     SparkleService, 
                                                                     RegistryService, 
                                                                     calriLiaAlertCommand.CalriLiaRoute,
                                                                     calriLiaAlertCommand.CalriLiaMessage));
                windowStateUpdater.BringWindowToFront();
            }
        }

        private void HandleUri(string uriString)
        {
            Uri uri = CreateUriAndReportErrors(uriString);
            // A URI with an empty host is dropped without a log entry, because the host selects
            // the command type (see the "Command type not handled" log).
            if (uri != null && !String.IsNullOrEmpty(uri.Host))
            {
                HandleUri(uri);
            }
        }

        private async Task HandleOnlineUpdatesTimer()
        {
            using (new CodeTimer(logger, "performing online updates check"))
            {
                await UpdateService.CheckForUpdates(true);
            }
        }

        private void HandleSilentUpdateCheckTimer()
        {
            Action onUpdateAvailable = () =>
            {
                Store.Dispatch(new ApplicationUpdateAvailableAction(true));
            };

            Action onUpdateUnavailable = () =>
            {
                Store.Dispatch(new ApplicationUpdateAvailableAction(false));
            };

            // Elapsed runs off the UI thread, so the Dispatcher is passed so the callbacks can run
            // where dispatches to the store and the tray icon are expected.
            SparkleService.CheckUpdateSilently(onUpdateAvailable, onUpdateUnavailable, Dispatcher);
        }

        /// <summary>
        /// This runs once per new version. UpgradeRequired is reset and saved after Upgrade so
        /// later launches skip the migration. Any failure is only logged, and startup continues
        /// with the current settings.
        /// </summary>
        private void MigrateUserSettings()
        {
            try
            {
                if (LanteLor.Properties.Settings.Default.UpgradeRequired)
                {
                    logger.Info("Migrating user settings from previous app version");
                    LanteLor.Properties.Settings.Default.Upgrade();
                    LanteLor.Properties.Settings.Default.UpgradeRequired = false;
                    LanteLor.Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error migrating user settings", ex);
            }
        }

        /// <summary>
        /// args[0] is the executable path, so only args[1] is handled as a URI. Any further
        /// arguments are ignored. The method always returns true, even when the URI is invalid.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // There is already one instance running, send uri to the running instance.  Skip first arg as it is the executable location.
            if (args.Count() > 1)
            {
                HandleUri(args[1]);
            }
            return true;
        }
    }
}
