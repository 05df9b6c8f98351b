/*
 * A WPF page that asks the user whether to keep error reporting on. While the page is loaded the
 * navigation menu button is hidden, and it is shown again on unload. Both buttons go through one
 * handler, which dispatches the chosen preference to the Redux store, waits for it, then navigates
 * back. Hyperlinks open in the external browser through the process service, either on click or on
 * the Space key.
 */
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Redux;

namespace LanteLor.Pages
{
    public partial class ErrorReportingOptOut : Page
    {
        private static readonly ILog _logger = LogManager.GetLogger<ErrorReportingOptOut>();
        private readonly IProcessService _processService;
        private readonly State.IActionCreator _actionCreator;
        private readonly Redux.IStore<State.AppState> _store;
        private readonly State.INavigationService _navigationService;
        /// <summary>
        /// Handed unchanged to NavigateToPreviousPage after every button choice.
        /// </summary>
        private readonly Func<Page> _getFallbackPage;

        public Uri PrivacyPolicyUri => new Uri("https://vendor.example/logs/privacy-policy");

        public ErrorReportingOptOut(
            IProcessService processService,
            State.IActionCreator actionCreator,
            Redux.IStore<State.AppState> store,
            State.INavigationService navigationService,
            Func<Page> getFallbackPage)
        {
            _processService = processService;
            _actionCreator = actionCreator;
            _store = store;
            _navigationService = navigationService;
            _getFallbackPage = getFallbackPage;

            InitializeComponent();
        }

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _navigationService.HideMenuButton();
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            _navigationService.ShowMenuButton();
        }

        void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            HandleButtonClick(e, true);
        }

        void TurnOffButton_Click(object sender, RoutedEventArgs e)
        {
            HandleButtonClick(e, false);
        }

        void HyperlinkClick(object sender, RequestNavigateEventArgs e)
        {
            OpenHyperlinkUri(e.Uri);

            // Marking the event handled keeps the hyperlink from navigating inside the hosting
            // frame, since the page has already opened it externally.
            e.Handled = true;
        }

        void Hyperlink_KeyDown(object sender, KeyEventArgs e)
        {
            var hyperlink = sender as Hyperlink;

            // A sender that is not a Hyperlink is logged by its type name and ignored; a null
            // sender logs an empty message.
            if (hyperlink == null)
            {
                _logger.Error($"{sender?.GetType().Name}");
                return;
            }

            switch (e.Key)
            {
                // Only Space is handled here; every other key passes through unhandled.
                case Key.Space:
                    OpenHyperlinkUri(hyperlink.NavigateUri);

                    e.Handled = true;
                    break;
            }
        }

        void OpenHyperlinkUri(Uri uri)
        {
            _processService.OpenWebpageUsingUrl(uri.AbsoluteUri);
        }

        /// <summary>
        /// Continue passes true and Turn Off passes false. Navigation starts only after the
        /// dispatch completes, so if the dispatch throws, the page stays where it is.
        /// </summary>
        async void HandleButtonClick(RoutedEventArgs e, bool isEnabled)
        {
            await _store.Dispatch(_actionCreator.SetErrorReportingUserPreference(isEnabled));

            e.Handled = true;

            _navigationService.NavigateToPreviousPage(_getFallbackPage);
        }
    }
}
