/*
 * Page that asks the user to confirm the account being enrolled as an authenticator. On load it
 * reads the enrollment data from the app state store and writes the username, in semi-bold, into
 * the localized confirmation sentence. The Yes and Cancel buttons both first disable the buttons
 * and clear keyboard focus, then dispatch the confirm or cancel enrollment action to the store.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using LanteLor.Attributes;
using Redux;
using LanteLor.Resources;
using LanteLor.State;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.Logging;

namespace LanteLor.Pages.DesktopAuthenticator
{
    /// <summary>
    /// Interaction logic for ConfirmAccount.xaml
    /// </summary>
    [ExcludeFromPageNavHistory]
    public partial class ConfirmAccount : AuthenticatorPage
    {
        private static readonly ILog _logger = LogManager.GetLogger<ConfirmAccount>();
        private readonly IStore<AppState> _appStateStore;
        private readonly IActionCreator _actionCreator;

        // Placeholder text is localize-able
        // When placeholder is replaced by a valid account name, displayed in semi-bold
        private const String AccountNamePlaceholder = "**%@**";

        protected override int? InactivityTimeoutSeconds { get => 60; } // 1 minute

        public ConfirmAccount(IStore<AppState> appStateStore, INavigationService navigationService, IActionCreator actionCreator) : base(_logger, appStateStore, navigationService, actionCreator)
        {
            InitializeComponent();

            this._appStateStore = appStateStore;
            this._actionCreator = actionCreator;
        }

        // Replaces placeholder content
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            EnrollmentData dataBase = this._appStateStore.GetState().EnrollAuthenticatorState.EnrollmentData;
            // A null value or any other EnrollmentData subtype fails this pattern match, so the
            // page throws instead of showing a sentence without a name.
            if (dataBase is AuthenticatorEnrollmentData enrollmentData)
            {
                SetAccountName(enrollmentData.Username);
            }
            else
            {
                throw new Exception("Invalid enrollment state");
            }
        }

        // Replace the account name placeholder string with our own text
        private void SetAccountName(String accountName)
        {
            // The localized body must contain the placeholder at least once, because splits[1] is
            // read below. For "Is **%@** your account?" the parts are "Is " and " your account?".
            // Any text after a second placeholder is dropped.
            String[] splits = LocalizationResources.DesktopAuthenticator_ConfirmAccount_AccountConfirmationBody.Split(new string[] { AccountNamePlaceholder }, StringSplitOptions.None);
            Run textRun = new Run(accountName)
            {
                FontWeight = FontWeights.SemiBold
            };

            this.ConfirmationTextBlock.Inlines.Add(splits[0]);
            this.ConfirmationTextBlock.Inlines.Add(textRun);
            this.ConfirmationTextBlock.Inlines.Add(splits[1]);
        }

        /// <summary>
        /// Both buttons are turned off before dispatching, so that no further click can send
        /// another action while the dispatch is awaited.
        /// </summary>
        private void DisableButtonsWhileWaiting()
        {
            Keyboard.ClearFocus();

            this.cancelButton.IsEnabled = false;
            this.yesButton.IsEnabled = false;
        }

        private async void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DisableButtonsWhileWaiting();
            // Because this handler is async void, an exception from Dispatch is not returned to
            // the caller.
            await this._appStateStore.Dispatch(this._actionCreator.CancelEnrollAuthenticator());
        }

        private async void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DisableButtonsWhileWaiting();
            await this._appStateStore.Dispatch(this._actionCreator.ConfirmEnrollAuthenticator());
        }
    }
}
