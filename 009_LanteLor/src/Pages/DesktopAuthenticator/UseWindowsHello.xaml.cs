/*
 * Windows Hello enrollment page. When it loads, it checks the app state's enrollment data. Only if
 * that data is an AuthenticatorEnrollmentData does it dispatch the confirm-enrollment action from
 * the action creator and await the store. The page is kept out of page navigation history and sets
 * a 60-second inactivity timeout.
 */
using System;
using System.Windows;
using LanteLor.Attributes;
using LanteLor.State;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.Logging;
using Redux;

namespace LanteLor.Pages.DesktopAuthenticator
{
    /// <summary>
    /// Interaction logic for UseWindowsHello.xaml
    /// </summary>
    [ExcludeFromPageNavHistory]
    public partial class UseWindowsHello : AuthenticatorPage
    {
        private static readonly ILog _logger = LogManager.GetLogger<UseWindowsHello>();

        private readonly IStore<AppState> _appStateStore;
        private readonly IActionCreator _actionCreator;

        protected override int? InactivityTimeoutSeconds
        { 
            get => 60;
        }

        public UseWindowsHello(
            IStore<AppState> appStateStore,
            INavigationService navigationService,
            IActionCreator actionCreator
        )
        : base(_logger, appStateStore, navigationService, actionCreator)
        {
            InitializeComponent(); 
            // The store and action creator are kept here, and also passed to the base class,
            // because Page_Loaded uses them directly.
            _appStateStore = appStateStore;
            _actionCreator = actionCreator;
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The type test is false for null, so nothing is dispatched when there is no
            // enrollment data.
            if (_appStateStore.GetState().EnrollAuthenticatorState.EnrollmentData is AuthenticatorEnrollmentData)
            {
                await _appStateStore.Dispatch(_actionCreator.ConfirmEnrollWindowsHelloAuthenticator());
            }
        }
    }
}
