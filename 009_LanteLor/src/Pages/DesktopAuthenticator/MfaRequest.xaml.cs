/*
 * Shows an incoming MFA request from the app store's PerformMfaState and sends the user's approve
 * or deny answer back through the store. The constructor reads the request data once and fills the
 * text fields, the integration name, the banner colour and the logo. Page_Loaded then measures the
 * logo and adjusts the card padding and canvas height. When the request asks for Windows Hello,
 * Page_Loaded approves it without a button press; otherwise either button disables both and
 * dispatches the response through the action creator.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LanteLor.Attributes;
using LanteLor.Resources;
using LanteLor.State;
using LanteLor.Utilities;
using ObmeLia.Logging;
using ObmeLia.DesktopAuthenticator.Models;
using Redux;

namespace LanteLor.Pages.DesktopAuthenticator
{
    [ExcludeFromPageNavHistory]
    public partial class MfaRequest : AuthenticatorPage, INotifyPropertyChanged
    {
        private static readonly ILog _logger = LogManager.GetLogger<MfaRequest>();
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Marker inside the localized body text that SetIntegrationName replaces with the
        /// integration name.
        /// </summary>
        private const string IntegrationNamePlaceholder = "**%@**";
        private readonly IStore<AppState> _appStateStore;
        private readonly IActionCreator _actionCreator;

        private bool _useWindowsHello;
        public bool UseWindowsHello
        {
            get => _useWindowsHello;
            private set
            {
                _useWindowsHello = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        /// <summary>
        /// Derived from UseWindowsHello: the approve/deny buttons are shown only when Windows Hello
        /// is not used.
        /// </summary>
        public bool ShowConventionalCTA => !UseWindowsHello;
        public double MfaDataItemMaxTextWidth => 311;
        public int CardTopPadding => 55;

        private int _cardContentTopPadding;
        public int CardContentTopPadding
        {
            get => _cardContentTopPadding;
            private set
            {
                _cardContentTopPadding = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        private int _integrationLogoTopPadding;
        public int IntegrationLogoTopPadding
        {
            get => _integrationLogoTopPadding;
            private set
            {
                _integrationLogoTopPadding = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        /// <summary>
        /// Banner colour used when the request has no customer colour or the colour fails to parse.
        /// </summary>
        private readonly Color _defaultBannerColor = Color.FromRgb(21, 92, 222);

        public MfaRequest(
            IStore<AppState> appStateStore,
            INavigationService navigationService,
            IActionCreator actionCreator)
            : base(_logger, appStateStore, navigationService, actionCreator)
        {
            InitializeComponent();

            _appStateStore = appStateStore;
            _actionCreator = actionCreator;

            // Starting value only; Page_Loaded replaces it once the logo's real height is known.
            CardContentTopPadding = CardTopPadding;

            var performMfaState = _appStateStore.GetState().PerformMfaState;

            AccountName.Text = performMfaState.MfaData.AccountName;
            Location.Text = performMfaState.MfaData.Location;
            UserName.Text = performMfaState.MfaData.UserName;
            // Formats the request time on a 12-hour clock, for example 9:05 PM.
            AuthStartTime.Text = performMfaState.MfaData.MfaTime.ToString("h:mm tt");

            SetIntegrationName(performMfaState.MfaData.IntegrationName);
            SetBannerColor(performMfaState.MfaData.CustomerColor);
            SetIntegrationLogo(performMfaState.MfaData.IntegrationLogo);

            UseWindowsHello = performMfaState.MfaData.UseWindowsHello;
        }

        /// <summary>
        /// The logo border is made visible on every path: with no logo, with a decoded logo, and
        /// after a decode error, which is logged rather than thrown.
        /// </summary>
        private void SetIntegrationLogo(string integrationLogo)
        {
            if (string.IsNullOrWhiteSpace(integrationLogo))
            {
                IntegrationLogoBorder.Visibility = Visibility.Visible;
                return;
            }

            try
            {
                IntegrationLogo.Source = UrlImageUtilities.GetImageFromBase64Url(integrationLogo);
            }
            catch (Exception exception)
            {
                _logger.Error("Failed to decode integration logo", exception);
            }

            IntegrationLogoBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Falls back to the default colour both for blank input and for input that ParseColor
        /// rejects, so the canvas always gets a background.
        /// </summary>
        private void SetBannerColor(string customerColor)
        {
            Color backgroundColor;
            if (string.IsNullOrWhiteSpace(customerColor))
            {
                backgroundColor = _defaultBannerColor;
            }
            else
            {
                try
                {
                    backgroundColor = UrlImageUtilities.ParseColor(customerColor);
                }
                catch (Exception exception)
                {
                    _logger.Error("Failed to parse background color", exception);
                    backgroundColor = _defaultBannerColor;
                }
            }

            MainCanvas.Background = new SolidColorBrush(backgroundColor);
        }

        /// <summary>
        /// Runs after layout because ActualHeight is only known then. For example, a logo border 80
        /// high gives an adjustment of 40, content padding 55 + 40 = 95 and logo padding 55 - 40 =
        /// 15. The logo therefore sits half over the card's top edge.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var storeState = _appStateStore.GetState().PerformMfaState;

            var integrationLogoAdjustment = (int)(IntegrationLogoBorder.ActualHeight / 2);
            CardContentTopPadding = CardTopPadding + integrationLogoAdjustment;
            IntegrationLogoTopPadding = CardTopPadding - integrationLogoAdjustment;

            // The canvas is sized to the content panel plus the recomputed top padding so the card
            // fits inside it.
            MainCanvas.Height = ContentPanel.ActualHeight + CardContentTopPadding;
            if (storeState.MfaData.UseWindowsHello)
            {
                // Windows Hello requests are approved here automatically, without calling
                // DisableButtonsWhileWaiting.
                await PerformResponse(MfaResponse.Approve);
            }
        }

        private async void DenyButton_Click(object sender, RoutedEventArgs e)
        {
            DisableButtonsWhileWaiting();
            await PerformResponse(MfaResponse.Deny);
        }

        private async void ApproveButton_Click(object sender, RoutedEventArgs e)
        {
            DisableButtonsWhileWaiting();
            await PerformResponse(MfaResponse.Approve);
        }

        /// <summary>
        /// Both buttons and the automatic Windows Hello path send their answer through this single
        /// store dispatch.
        /// </summary>
        private async Task PerformResponse(MfaResponse mfaResponse)
        {
            await _appStateStore.Dispatch(_actionCreator.RespondToMfa(mfaResponse));
        }

        /// <summary>
        /// Requires the localized body to contain the placeholder; without it texts has one element
        /// and texts[1] throws. Only the text around the first placeholder is used, and the name is
        /// inserted between those two parts in semibold.
        /// </summary>
        private void SetIntegrationName(string integrationName)
        {
            var texts = LocalizationResources.DesktopAuthenticator_MfaRequest_Body
                .Split(new[] { IntegrationNamePlaceholder }, StringSplitOptions.None);

            var formattedIntegrationName = new Run(integrationName) { FontWeight = FontWeights.SemiBold };
            
            MfaBodyTextBlock.Inlines.Add(texts[0]);
            MfaBodyTextBlock.Inlines.Add(formattedIntegrationName);
            MfaBodyTextBlock.Inlines.Add(texts[1]);
        }

        /// <summary>
        /// Clears keyboard focus and disables both buttons before dispatch, so no second response
        /// can be clicked or keyed in while the first is pending. The halved icon opacity shows the
        /// disabled state.
        /// </summary>
        private void DisableButtonsWhileWaiting()
        {
            Keyboard.ClearFocus();

            ApproveButton.IsEnabled = false;
            DenyButton.IsEnabled = false;

            ApproveButton.IconOpacity = 0.5;
            DenyButton.IconOpacity = 0.5;
        }
    }
}
