/*
 * A WPF page that lists server scopes held in a Redux store's CalriLiaStatus and lets the user
 * remove one. The constructor seeds an observable list from the given strings and subscribes to
 * store changes of CalriLiaStatus, which feed HandleState. Loading binds the list, starts a status
 * fetch and applies the current state; unloading disposes the subscription. Deleting clears the
 * config through the service, dispatches a status without that hostname and navigates to
 * CalriLiaRegister.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using ObmeLia.Utilities.Services;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Reactive.Linq;
using LanteLor.State;
using LanteLor.State.Actions;

namespace LanteLor.Pages
{
    public partial class CalriLiaRegisteredServers : Page
    {
        public class RegisteredServerItem : IEquatable<RegisteredServerItem>
        {
            public string ServerHostname { get; set; }
            public string ServerHostnameNoScheme { get { return ServerHostname.Remove(0, 8);} }
           
            /// <summary>
            /// Equality and hashing use only ServerHostname, which lets Except in HandleState
            /// compare lists by hostname.
            /// </summary>
            public bool Equals(RegisteredServerItem item)
            {
                return ServerHostname == item?.ServerHostname;
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as RegisteredServerItem);
            }

            public override int GetHashCode()
            {
                return ServerHostname.GetHashCode();
            }
        }

        readonly Redux.IStore<State.AppState> store;
        readonly CalriLiaService calriLiaService;

        IDisposable calriLiaStatusSubscription;
        readonly INavigationService windowNavigationService;

        ObservableCollection<RegisteredServerItem> registeredServers;

        private async Task GetCalriLiaStatus()
        {
            store.Dispatch(new CalriLiaStatusAction(await calriLiaService.GetStatus()));
        }

        public CalriLiaRegisteredServers(Redux.IStore<State.AppState> store, CalriLiaService calriLiaService, INavigationService windowNavigationService, List<string> registeredServers)
        {
            this.store = store;
            this.calriLiaService = calriLiaService;
            this.registeredServers = RegisteredScopesToItems(registeredServers);
            this.windowNavigationService = windowNavigationService;
            InitializeComponent();

            // The anonymous object compares CalriLiaStatus by value, so changes to other parts of
            // the state don't reach HandleState.
            calriLiaStatusSubscription = store.DistinctUntilChanged(state => new { state.CalriLiaStatus })
                .Subscribe(state =>
                {
                HandleState(state);
            });
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            calriLiaStatusSubscription.Dispose();
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (store != null)
            {
                registeredServersList.ItemsSource = registeredServers;
                // The returned task isn't awaited, so HandleState below runs on the current state
                // first; the fetched status arrives later through the subscription.
                this.Dispatcher.Invoke(GetCalriLiaStatus);
                HandleState(store.GetState());
            }
        }

        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var deletedItem = button.DataContext as RegisteredServerItem;
            string deletedHostname = deletedItem.ServerHostname;

            var appState = store.GetState();
            var status = appState.CalriLiaStatus;
            var port = status.Port;

            // Port comes from the stored status, so that status must already be present when the
            // button is clicked.
            await calriLiaService.ClearConfig(port);

            // Drops every exact match of the hostname, while Version and port are copied so only
            // the scope list changes.
            var newRegisteredScopes = status.Status.RegisteredScopes.Where(s => s != deletedHostname).ToList();
            var valnovanStatus = new ObmeLia.Web.CalriLiaStatus(new ObmeLia.Web.CalriLiaStatusResponse()
            {
                RegisteredScopes = newRegisteredScopes,
                Version = appState.CalriLiaStatus.Status.Version
            }, port);
            store.Dispatch(new CalriLiaStatusAction(valnovanStatus));
            windowNavigationService.SetNavigation(new CalriLiaRegister(store, calriLiaService, windowNavigationService));
        }

        private void HandleState(AppState appState)
        {
            var updatedRegisteredServers = RegisteredScopesToItems(appState.CalriLiaStatus.Status.RegisteredScopes);

            // Except works as a set difference, so a change in order or duplicates alone won't
            // rebuild the list; for example, [a, b] against [b, a] leaves it untouched.
            if (updatedRegisteredServers.Except(registeredServers).Any() || registeredServers.Except(updatedRegisteredServers).Any())
            {
                // The list is refilled in place because it is the ItemsSource bound in
                // Page_Loaded; a new collection wouldn't reach the view.
                registeredServers.Clear();
                foreach (var server in updatedRegisteredServers)
                {
                    registeredServers.Add(server);
                }
            }
        }

        /// <summary>
        /// Blank or whitespace-only entries are skipped, so they never show up as rows.
        /// </summary>
        private ObservableCollection<RegisteredServerItem> RegisteredScopesToItems(IEnumerable<string> servers)
        {
            return new ObservableCollection<RegisteredServerItem>(servers
                .Where(s => !String.IsNullOrWhiteSpace(s))
                .Select(r => new RegisteredServerItem()
                {
                    ServerHostname = r
                })
                .ToList());
        }
    }
}
