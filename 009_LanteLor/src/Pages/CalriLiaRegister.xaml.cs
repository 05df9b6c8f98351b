/*
 * Lets the user register a server hostname: each text change re-runs the hostname check and
 * enables the add button only when it passes, and Enter or the button sends the checked hostname
 * with the port from the store's current state to the service. On success the page navigates to
 * the registered-servers page with an updated list; cancel goes back to the home page.
 */
using LanteLor.State;
using ObmeLia.Utilities.Services;
using Redux;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanteLor.Pages
{
    public partial class CalriLiaRegister : Page
    {
        /// <summary>
        /// Read on every add, so the port and the registered scopes come from the state at click
        /// time.
        /// </summary>
        private readonly IStore<AppState> store;
        private readonly CalriLiaService calriLiaService;
        private readonly INavigationService windowNavigationService;

        public CalriLiaRegister(
            IStore<AppState> store,
            CalriLiaService calriLiaService,
            INavigationService windowNavigationService)
        {
            this.store = store;
            this.calriLiaService = calriLiaService;
            this.windowNavigationService = windowNavigationService;

            InitializeComponent();
        }

        private async void AddHostnameButton_Click(object sender, RoutedEventArgs e)
        {
            AppState appState = store.GetState();
            ObmeLia.Web.CalriLiaStatus calriLiaStatus = appState.CalriLiaStatus;
            int port = calriLiaStatus.Port;
            string targetServer = ValidateTargetServer(registerHostname.Text);

            if (await this.calriLiaService.SendConfig(targetServer, port))
            {
                // Drops blank entries and entries equal to the raw typed text, then appends the
                // checked value, so the new server ends up last in the list.
                var registeredServers = calriLiaStatus.Status.RegisteredScopes.Where((string s) => s != registerHostname.Text && !string.IsNullOrWhiteSpace(s)).ToList();
                registeredServers.Add(targetServer);
                windowNavigationService.SetNavigation(new CalriLiaRegisteredServers(store, calriLiaService, windowNavigationService, registeredServers));
            }
        }

        private void RegisterHostname_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The button is enabled only if the last text change passed the check, so Enter
                // never submits text the button would refuse.
                if (addHostname.IsEnabled)
                {
                    AddHostnameButton_Click(this, new RoutedEventArgs());
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.windowNavigationService.SetNavigation(new CalriLiaHome(this.store, this.calriLiaService, this.windowNavigationService));
        }

        private void RegisterHostname_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.addHostname.IsEnabled = ValidateTargetServer(this.registerHostname.Text) != null;
        }

        /// <summary>
        /// Returns null for rejected input, or else a fixed prefix plus the parsed host.
        /// </summary>
        private string ValidateTargetServer(string server)
        {
            string trimServer = server.Trim();

            if (!trimServer.Contains(Apps.Client.b("")))
            {
                return null;
            }

            if (trimServer.StartsWith(Apps.Client.b("")))
            {
                return null;
            }

            // Input that lacks the prefix gets it added, so the Uri constructor can parse it.
            if (!trimServer.StartsWith(Apps.Client.b("")))
            {
                trimServer = Apps.Client.b("") + trimServer;
            }

            Uri serverUri;
            try
            {
                serverUri = new Uri(trimServer);
            }
            catch
            {
                return null;
            }

            if (serverUri.PathAndQuery != Apps.Client.b(""))
            {
                return null;
            }

            if (serverUri.Fragment != "")
            {
                return null;
            }

            // Only the host is kept, so any port or user info in the typed text is dropped.
            return Apps.Client.b("") + serverUri.Host;
        }
    }
}
