/*
 * A WPF page that confirms Windows Hello, with behaviour chosen by the mode given to its
 * constructor. In enrollment mode, loading the page starts a spinner and dispatches a
 * confirm-enrollment action through the Redux store. It then re-reads the store to decide whether
 * to set HelloSucceeded, whose change notifications let bound elements leave the waiting state.
 * The two button handlers disable themselves and navigate on: one to an MFA request page, the
 * other to an enable page with a remediation source derived from the mode.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Redux;

using LanteLor.Attributes;
using LanteLor.Pages.DesktopAuthenticator.Enums;
using LanteLor.State;

using ObmeLia.Configuration;
using static ObmeLia.Configuration.Constants.DesktopAuthenticator;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Logging;

namespace LanteLor.Pages.DesktopAuthenticator
{
    [ExcludeFromPageNavHistory]
    public partial class ConfirmWindowsHello : AuthenticatorPage, INotifyPropertyChanged
    {
        private static readonly ILog _logger = LogManager.GetLogger<ConfirmWindowsHello>();
        private readonly IStore<AppState> _appStateStore;
        private readonly INavigationService _navigationService;
        private readonly IActionCreator _actionCreator;
        private readonly IDesktopAuthenticatorService _desktopAuthenticatorService;

        /// <summary>
        /// Fixed for the page's lifetime, so the Is*Mode properties that read it never raise change
        /// notifications.
        /// </summary>
        private readonly ConfirmWindowsHelloMode _mode;
        private bool _helloSucceeded;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Overrides the base page's inactivity timeout with 60 seconds.
        /// </summary>
        protected override int? InactivityTimeoutSeconds => 60;
        public bool IsEnrollmentMode => _mode == ConfirmWindowsHelloMode.Enrollment;
        public bool IsMfaMode => _mode == ConfirmWindowsHelloMode.Mfa;
        public bool IsSetupRequiredMode => _mode == ConfirmWindowsHelloMode.MfaSetupRequired ||
            _mode == ConfirmWindowsHelloMode.EnrollmentSetupRequired;
        /// <summary>
        /// Derived with no setter of its own, so its change notification is raised from the
        /// HelloSucceeded setter.
        /// </summary>
        public bool IsWaitingForHello => !HelloSucceeded;

        public bool HelloSucceeded {
            get {
                return _helloSucceeded;
            }
            // Has no equality check, so assigning the current value still raises both
            // notifications.
            private set {
                _helloSucceeded = value;
                // Without this event, bindings to IsWaitingForHello would keep their old value
                // when HelloSucceeded changes.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWaitingForHello)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HelloSucceeded)));
            }
        }

        public ConfirmWindowsHello(
            IStore<AppState> appStateStore,
            INavigationService navigationService,
            IActionCreator actionCreator,
            ConfirmWindowsHelloMode mode,
            IDesktopAuthenticatorService desktopAuthenticatorService
        ) : base(_logger, appStateStore, navigationService, actionCreator)
        {
            _appStateStore = appStateStore;
            _navigationService = navigationService;
            _actionCreator = actionCreator;
            _desktopAuthenticatorService = desktopAuthenticatorService;

            _mode = mode;

            InitializeComponent();
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // In any mode other than enrollment, loading does nothing and the page waits for a
            // button click.
            if (IsEnrollmentMode)
            {
                StartSpinnerAnimation();
                var state = _appStateStore.GetState();
                // The type pattern also fails on null, so the confirm action is dispatched only
                // when enrollment data of that type exists.
                if (state.EnrollAuthenticatorState.EnrollmentData is AuthenticatorEnrollmentData)
                {
                    await _appStateStore.Dispatch(_actionCreator.ConfirmEnrollWindowsHelloAuthenticator());
                    // State is read again after the awaited dispatch because the action may have
                    // replaced it. Non-null enrollment data counts as success; otherwise
                    // HelloSucceeded stays false and the spinner keeps running.
                    if (_appStateStore.GetState().EnrollAuthenticatorState.EnrollmentData != null)
                        HelloSucceeded = true;
                }
            }
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before navigating, so a repeated click cannot create and navigate to a
            // second page.
            continueButton.IsEnabled = false;
            Keyboard.ClearFocus();

            var mfaRequest = new MfaRequest(_appStateStore, _navigationService, _actionCreator);
            _navigationService.SetNavigation(mfaRequest);
        }

        private void ContinueToSetupButton_Click(object sender, RoutedEventArgs e)
        {
            // EnrollmentSetupRequired maps to ValnovanWindows; every other mode, MfaSetupRequired
            // included, maps to ValnovanMfa.
            var remediationSource = _mode == ConfirmWindowsHelloMode.EnrollmentSetupRequired
                ? RemediationSource.ValnovanWindows
                : RemediationSource.ValnovanMfa;

            continueToSetupButton.IsEnabled = false;
            Keyboard.ClearFocus();

            var page = new EnableWindowsHello(
                _appStateStore,
                _navigationService,
                _actionCreator,
                remediationSource,
                _desktopAuthenticatorService);

            _navigationService.SetNavigation(page);
        }

        private void StartSpinnerAnimation()
        {
            // Turns through a full 360 degrees each second, forever. The conditional cast below
            // skips the animation if the image's RenderTransform is not a RotateTransform.
            var doubleAnimation = new DoubleAnimation()
            {
                From = 0.0,
                To = 360,
                Duration = new Duration(TimeSpan.FromSeconds(1)),
                RepeatBehavior = RepeatBehavior.Forever,
            };

            (spinnerImage.RenderTransform as System.Windows.Media.RotateTransform)?
                .BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, doubleAnimation);
        }
    }
}
