using ObmeLia.Logging;
using Redux;
using System.Windows;
using System.Windows.Input;
using LanteLor.Attributes;
using LanteLor.State;

namespace LanteLor.Pages.DesktopAuthenticator
{
    /// <summary>
    /// Valnovan Authenticator app intergration state page that informs the user that their account has
    /// successfully been linked to Valnovan Mobile and is ready for use in login requests.
    /// </summary>
    [ExcludeFromPageNavHistory]
    public partial class AccountLinked : AuthenticatorPage
    {
        private static readonly ILog _logger;
        private readonly IStore<AppState> _appStateStore;
        private readonly IActionCreator _actionCreator;

        protected override int? InactivityTimeoutSeconds => 60;

        public AccountLinked(
            IStore<AppState> appStateStore, 
            INavigationService navigationService, 
            IActionCreator actionCreator) : base(_logger, appStateStore, navigationService, actionCreator)
        {
            InitializeComponent();

            _appStateStore = appStateStore;
            _actionCreator = actionCreator;
        }

        private async void ContinueToLogin_Click(object sender, RoutedEventArgs e)
        {
            DisableButtonsWhileWaiting();
            await _appStateStore.Dispatch(_actionCreator.CompleteEnrollAuthenticator());
        }

        private void DisableButtonsWhileWaiting()
        {
            Keyboard.ClearFocus();
            yesButton.IsEnabled = false;
        }

        static AccountLinked()
        {
                _logger = LogManager.GetLogger<AccountLinked>();
        }
    }
}
