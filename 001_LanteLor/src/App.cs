/*
 * Runs the desktop app: it keeps one instance running, turns URIs into commands and serves local
 * HTTP and HTTPS routes that feed the same command handling. Main stops a second launch after a
 * toast, and that launch's URI reaches the running instance through SignalExternalCommandLineArgs.
 * Startup records the app's name and version in the Redux store, wires up the main window and tray
 * icon, watches the store for a close request, starts both listeners and then handles any launch
 * URI. Exit disposes the timer, subscription, tray icon and listeners unless a session end has
 * unhooked it first.
 */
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
using ObmeLia.Communication.Handlers;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Configuration;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Toast;
using ObmeLia.Update;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Web;
using DHLConstants = ObmeLia.Configuration.Constants;

namespace LanteLor {
    public partial class App : Application, ISingleInstanceApp, IUriHandler {

        /// <summary>
        /// All state changes pass through AppStateReducer.Execute as actions are dispatched, such
        /// as the name and version at startup, and the close state watched in Application_Startup
        /// reads from this store.
        /// </summary>
        public IStore<AppState> Store { get; } =
            new Store<AppState>(
                AppStateReducer.Execute,
                new AppState()
            );

        [STAThread]
        public static void Main(string[] args) {
            // InitializeAsFirstInstance returns false when another process already holds the
            // "LanteLor" key, so this process only shows a toast and returns without building an
            // App.
            if (!SingleInstance<App>.InitializeAsFirstInstance("LanteLor")) {
                ToastService toastService = new ToastService(new ToastNotificationWrapper(), new ProcessService());
                toastService.ToastGenericRequest(
                        "AppRunningGroup",
                        "AlreadyRunningTag",
                        "LanteLor Application is Running",
                        "The LanteLor application is running."
                );
                logger.Info(AppAlreadyRunningMessage);
                return;
            }

            // Only a lone argument not starting with "--" counts as a launch URI; for example
            // "--minimized", or any two arguments, leaves uri empty and startup handles no URI.
            string uri = "";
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

            // Run blocks until the app shuts down, so the single-instance registration is released
            // only after the message loop has ended.
            SingleInstance<App>.Cleanup();
        }

        /// <summary>
        /// The result is true when the URI parsed to a command, not when that command finished,
        /// because ProcessCommand is started here and never awaited; the returned task is already
        /// complete.
        /// </summary>
        public Task<bool> HandleUri(Uri uri, Dictionary<string, string> additionalParams = null)
        {
            bool success = true;
            logger.Debug(String.Format("processing uri string: {0}", uri));

            try
            {
                ICommand launchCommand = CommandParser.ParseUriString(uri, additionalParams);
                if (launchCommand != null)
                {
                    // Health reports run on the thread pool, while every other command is run
                    // through the window's dispatcher on the UI thread.
                    if(launchCommand is HealthReportCommand)
                    {
                        Task.Run(async () => await ProcessCommand(launchCommand));
                    }
                    else
                    {
                        // Dispatcher.Invoke with an async lambda returns at the lambda's first
                        // await, so the rest of ProcessCommand continues on the UI thread after
                        // HandleUri has returned.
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
                // Parse exceptions are logged and reported as false instead of being thrown to
                // callers, which include startup and URIs forwarded from a second instance.
                logger.Error("exception encountered while handling uri arguments", ex);
                success = false;
            }

            return Task.FromResult(success);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string appName = HealthInformationService.GetApplicationName();
            string appVersion = HealthInformationService.GetApplicationVersion();

            logger.Info("Starting application with version " +  appVersion);
            IWindowsVersion windowsVersion = RegistryUtilities.GetWindowsVersion(SystemService, RegistryService);
            string osVersion = SystemService.RetrieveOperatingSystemCaption();
            logger.Info("Windows version " + osVersion + " " + windowsVersion.ToString());
            Store.Dispatch(new ApplicationNameAction(appName));
            Store.Dispatch(new ApplicationVersionAction(appVersion));

            MainWindow mainWindow = new MainWindow(ActionCreator,
                                                   RegistryService,
                                                   ProcessService,
                                                   SystemService,
                                                   LogLevelManager,
                                                   AutoUpdaterStateService,
                                                   AppIsLatestVersionService,
                                                   DllImportWrapper);
            // MainWindow shows itself for the error reporting opt-out, else starts minimized.
            windowStateUpdater = mainWindow.StateUpdater;
            // Minimizing is routed through windowStateUpdater, losing focus hides the flyout, and
            // closing can be cancelled; all three handlers share the same windowStateUpdater.
            mainWindow.StateChanged += MainWindow_StateChanged;
            mainWindow.Deactivated += MainWindow_Deactivated;
            mainWindow.Closing += MainWindow_Closing;

            // The tray icon gets the same windowStateUpdater, so tray actions and window events
            // act on one window state.
            TrayIcon = new SystemTrayIcon(appName, windowStateUpdater, RegistryService);

            // A close command ends in CloseApplicationAction; the app shuts down once it is reduced.
            CloseAppStateSubscription = Store
                .DistinctUntilChanged(state => state.CloseAppState)
                .Where(state => state.CloseAppState.CloseApplicationCalled)
                .Subscribe(state => Dispatcher.Invoke(Shutdown));

            // Each listener fails on its own: an error is logged and that server is set to null,
            // while the other one can still start.
            CreateHttpsServer();
            CreateHttpServer();

            // When MinimizeWindowToTaskBar is false, the window is not shown here.
            if (MinimizeWindowToTaskBar)
            {
                mainWindow.Show();
            }

            // The launch URI is handled last, after the store, window and listeners exist, so the
            // command it starts finds them ready.
            if (!String.IsNullOrEmpty(LaunchUri))
            {
                HandleUri(LaunchUri);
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
            // has begun, so the timers, tray icon and listeners are not torn down in that case. Move any cleanup that must survive a session end somewhere
            // other than Application_Exit.
            Exit -= Application_Exit;
        }

        /// <summary>
        /// Every step sits in one try, so if one step throws, for example removing the tray icon,
        /// the listener cleanup after it is skipped and only logged.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e) {
            try {
                OnlineUpdatesTimer?.Dispose();
                CloseAppStateSubscription?.Dispose();
                TrayIcon.DestroyNotificationIcon();
                CleanupHttpsServer();
                CleanupHttpServer();
            }
            catch (Exception ex) {
                logger?.Error("Failed to properly shut down the app.", ex);
            }
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            WindowState? currentState = windowStateUpdater.GetCurrentState();
            // Only the change to Minimized is handled; MinimizeWindow gets the setting that
            // decides how the window is minimized.
            if(currentState == WindowState.Minimized)
            {
                windowStateUpdater.MinimizeWindow(MinimizeWindowToTaskBar);
            }
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            windowStateUpdater.HideFlyout();
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When QuitShutsAppDown is false, the close button only minimizes the window and the
            // app keeps running.
            if(!QuitShutsAppDown)
            {
                e.Cancel = true; // Avoid closing the window and all the user controls inside it.
                windowStateUpdater.MinimizeWindow(MinimizeWindowToTaskBar);
            }
        }

        protected void CreateHttpsServer()
        {
            try {
                // The listener is bound to loopback and given a port range rather than one port;
                // both listeners get the same services and the same routes.
                httpsServer = new HttpServer(this, "https://127.0.0.1", DHLConstants.HttpsListenerPortRange, AuthenticodeCertificateService, ConnectionService, ProcessService, ProcessInfoService);
                AddAppRoutes(httpsServer);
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
                AddAppRoutes(httpServer);
                httpServer.Start();
            } catch (Exception ex)
            {
                logger.Error("Error starting HttpServer", ex);
                httpServer = null;
            }
        }

        /// <summary>
        /// The routes whose handlers use the app's services, and the route checks that both
        /// listeners share (one rate limit and one origin nonce validation for the app).
        /// </summary>
        private void AddAppRoutes(HttpServer server)
        {
            // Handler classes with their own service get only the app, while CommandPostHandler
            // routes list route options; of these options, only RateLimited and OriginNonce have
            // enforcements registered below. The keypair route carries no OriginNonce option.
            server.PostRoutes[CommandParser.EnrollAuthenticatorAction] = new EnrollAuthenticatorHandler(this, DesktopAuthenticatorService);
            server.PostRoutes[CommandParser.EnrollAuthenticatorResponseAction] = new CommandPostHandler<EnrollAuthenticatorResponseCommand>(this, RouteOption.RateLimited, RouteOption.EvteDex, RouteOption.OriginNonce);
            server.PostRoutes[CommandParser.EnrollAuthenticatorKeypair] = new CommandPostHandler<EnrollAuthenticatorKeypairCommand>(this, RouteOption.RateLimited, RouteOption.EvteDex);
            server.PostRoutes[CommandParser.MfaRequestAction] = new MfaRequestHandler(this, DesktopAuthenticatorService);
            server.PostRoutes[CommandParser.OpenSystemBrowserAction] = new CommandPostHandler<OpenSystemBrowserCommand>(this, RouteOption.RateLimited, RouteOption.EvteDex, RouteOption.OriginNonce);
            server.GetRoutes[CommandParser.SsoEmailAction] = new SsoEmailHandler(this, ConfigurationService, SerializeService);
            // This route key is a literal string, while the other route keys come from
            // CommandParser.
            server.GetRoutes["available_update"] = new AvailableAppUpdateHandler(_availableAppUpdateService, SerializeService);
            server.Enforcements[RouteOption.RateLimited] = RateLimitEnforcement;
            server.Enforcements[RouteOption.OriginNonce] = new OriginNonceEnforcement(OriginNonceValidationService);
        }

        protected void CleanupHttpsServer()
        {
            // httpsServer is null when creation or Start threw, so there is nothing to stop in
            // that case.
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
        /// Null or malformed strings are logged and give null instead of an exception, so callers
        /// must check the result.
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

        private void HandleUri(string uriString)
        {
            Uri uri = CreateUriAndReportErrors(uriString);
            if (uri != null && !String.IsNullOrEmpty(uri.Host))
            {
                HandleUri(uri);
            }
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // There is already one instance running, send uri to the running instance.  Skip first arg as it is the executable location.
            if (args.Count() > 1)
            {
                HandleUri(args[1]);
            }
            // True is returned whether or not the forwarded URI parsed or was handled.
            return true;
        }
    }
}
