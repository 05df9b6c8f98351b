/*
 * Shows the result of a multi-factor request the user has answered. The constructor takes the
 * chosen response, builds a confirmation image path from it and sets a localized message, and
 * passes the logger, store, navigation service and action creator to the base page. Approve gets
 * the approved image and text; every other value, including Deny, gets the denied ones.
 */
using LanteLor.Attributes;
using LanteLor.Resources;
using LanteLor.State;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.Logging;
using Redux;
using System.Windows.Controls;

namespace LanteLor.Pages.DesktopAuthenticator
{
    [ExcludeFromPageNavHistory]
    public partial class MfaConfirmation : AuthenticatorPage
    {
        private static readonly ILog _logger = LogManager.GetLogger<MfaConfirmation>();

        /// <summary>
        /// Hides any inherited ImageKey, so code that holds the page as its base type reads the
        /// base member instead.
        /// </summary>
        public new string ImageKey { get; private set; }

        public MfaConfirmation(
            IStore<AppState> appStateStore,
            IActionCreator actionCreator,
            INavigationService navigationService,
            MfaResponse mfaResponse
        ) : base(
            _logger,
            appStateStore,
            navigationService,
            actionCreator
        )
        {
            // Set before InitializeComponent, so the path already exists when the markup loads.
            ImageKey = GetConfirmationImageKey(mfaResponse);

            // Creates ConfirmationMessage, so the text assignments below must come after it.
            InitializeComponent();

            if (mfaResponse == MfaResponse.Approve)
            {
                ConfirmationMessage.Text = LocalizationResources.DesktopAuthenticator_MfaRequest_Confirmation_Approved;
            }
            else
            {
                ConfirmationMessage.Text = LocalizationResources.DesktopAuthenticator_MfaRequest_Confirmation_Denied;
            }
        }

        private string GetConfirmationImageKey(MfaResponse mfaResponse)
        {
            string imageSource;
            switch (mfaResponse)
            {
                case MfaResponse.Approve:
                    imageSource = LayoutResourceKeys.MfaRequestWelcome_Approved;
                    break;
                case MfaResponse.Deny:
                default:
                    imageSource = LayoutResourceKeys.MfaRequestWelcome_Denied;
                    break;
            }

            // Plain concatenation with no separator added, so RootFolderPath must end with its own
            // separator.
            return LayoutResourceKeys.RootFolderPath + imageSource + LayoutResourceKeys.PngExtension;
        }
    }
}
