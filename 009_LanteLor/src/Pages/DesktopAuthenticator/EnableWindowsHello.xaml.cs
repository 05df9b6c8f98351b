/*
 * Shows a WPF page that waits for the user to set up Windows Hello, then lets them move on to the
 * next step of the flow. On load it starts a spinner and a repeating two-second timer that asks
 * the desktop authenticator service whether Windows Hello is available. Once it is, the timer is
 * stopped and SetupComplete becomes true, raising change notifications so the view can switch from
 * polling to the completion prompt. Unloading the page or any polling failure also stops the
 * timer, and failures are dispatched to the app store as an error. The continue button navigates
 * to account confirmation or to an MFA request, depending on the remediation source given at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ObmeLia.Configuration;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Logging;
using ObmeLia.Remediation;
using static ObmeLia.Remediation.RemediationEntities;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Redux;
using LanteLor.Attributes;
using LanteLor.Models;
using LanteLor.Resources;
using LanteLor.State;
using RemediationSource = ObmeLia.Configuration.Constants.DesktopAuthenticator.RemediationSource;

namespace LanteLor.Pages.DesktopAuthenticator
{
    /// <summary>
    /// Prompt a user to setup Windows Hello as a security factor.
    /// </summary>
    [ExcludeFromPageNavHistory]
    public partial class EnableWindowsHello : AuthenticatorPage, INotifyPropertyChanged
    {
        private static readonly ILog _logger = LogManager.GetLogger<EnableWindowsHello>();
        private readonly IStore<AppState> _appStateStore;
        private readonly INavigationService _navigationService;
        private readonly IActionCreator _actionCreator;
        private readonly RemediationSource _remediationSource;
        private readonly IDesktopAuthenticatorService _desktopAuthenticatorService;
        /// <summary>
        /// Created by StartPolling and set back to null by StopPolling, so it is only non-null
        /// while polling is active.
        /// </summary>
        private ITimer _pollingTimer;
        private bool _setupComplete;
        /// <summary>
        /// Set by StopPolling so that timer ticks already under way when polling stops skip the
        /// service call.
        /// </summary>
        private bool _timersDisposed;
        private const int PollingIntervalMs = 2000;
        /// <summary>
        /// Hides any PropertyChanged member on the base page; the SetupComplete setter raises its
        /// notifications through this event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        public Models.RemediationInstructions Instructions { get; private set; }
        /// <summary>
        /// The setter raises two notifications because IsPollingForHello is derived from the same
        /// field and has no setter of its own to announce its change.
        /// </summary>
        public bool SetupComplete
        {
            get => _setupComplete;
            private set
            {
                _setupComplete = value;
                PropertyChanged?.Invoke(
                    this,
                    new PropertyChangedEventArgs(nameof(SetupComplete)));
                PropertyChanged?.Invoke(
                    this,
                    new PropertyChangedEventArgs(nameof(IsPollingForHello)));
            }
        }

        public bool IsPollingForHello => !_setupComplete;

        /// <summary>
        /// The ValnovanWindows source gets the enrollment prompt, and every other source gets the
        /// MFA prompt.
        /// </summary>
        public string SetupCompletePrompt =>
            _remediationSource == RemediationSource.ValnovanWindows
                ? LocalizationResources.DesktopAuthenticator_EnableWindowsHello_SetupCompleteEnrollPrompt
                : LocalizationResources.DesktopAuthenticator_EnableWindowsHello_SetupCompleteMfaPrompt;

        /// <summary>
        /// This page extends the inactivity timeout by as much as two minutes in order to
        /// accommodate the time it takes to setup Windows Hello and retry enrollment or
        /// push notifications on remediable entities.
        /// </summary>
        protected override int? InactivityTimeoutSeconds => 130;

        public EnableWindowsHello(
            IStore<AppState> appStateStore,
            INavigationService navigationService,
            IActionCreator actionCreator,
            RemediationSource remediationSource,
            IDesktopAuthenticatorService desktopAuthenticatorService)
            : base(_logger, appStateStore, navigationService, actionCreator)
        {
            _appStateStore = appStateStore;
            _navigationService = navigationService;
            _actionCreator = actionCreator;
            _remediationSource = remediationSource;
            _desktopAuthenticatorService = desktopAuthenticatorService;

            // The step texts are resource keys, not display text; step 1 is a link and steps 2 to
            // 4 are plain steps, indexed 1 to 4.
            Instructions = new Models.RemediationInstructions
            {
                EntityString = "hellosettings",
                Title = "hellosettings",
                Items = new List<IRemediationStep>()
                {
                    new RemediationLink { Index = 1, Text = "activateWindowsHelloButton" },
                    new RemediationStep { Index = 2, Text = "setupStep2" },
                    new RemediationStep { Index = 3, Text = "setupStep3" },
                    new RemediationStep { Index = 4, Text = "setupStep4" },
                }
            };

            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            StartSpinnerAnimation();
            StartPolling();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            StopPolling();
        }

        private void StartPolling()
        {
            // With AutoReset true, the timer fires every 2000 ms until StopPolling stops and
            // disposes it.
            _pollingTimer = new TimerAdapter
            {
                Interval = PollingIntervalMs,
                AutoReset = true,
            };
            _pollingTimer.Elapsed += PollingTimer_Elapsed;
            _pollingTimer.Start();
        }

        private void StopPolling()
        {
            // The flag is set before the timer stops, so a tick racing with the stop still sees
            // polling as finished.
            _timersDisposed = true;
            _pollingTimer?.Stop();
            if (_pollingTimer is IDisposable disposable)
            {
                disposable.Dispose();
            }
            _pollingTimer = null;
        }

        /// <summary>
        /// Because this handler is async void, its catch block is the only place where failures
        /// from the availability check are handled.
        /// </summary>
        private async void PollingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!_timersDisposed)
                {
                    bool helloAvailable = await _desktopAuthenticatorService
                        .IsWindowsHelloAvailable().ConfigureAwait(true);
                    if (helloAvailable)
                    {
                        // Runs on the page's dispatcher, so the property notifications reach the
                        // bindings on the UI thread. StopPolling runs before SetupComplete is set,
                        // so no later tick repeats the check after success.
                        Dispatcher.Invoke(() =>
                        {
                            StopPolling();
                            SetupComplete = true;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Polling stops before the error is reported, so a failing service does not
                // produce a new error every two seconds.
                Dispatcher.Invoke(() =>
                {
                    StopPolling();
                });
                // Passes the resource key "hellogenericerror" together with the exception to
                // HandleError, and the resulting action is dispatched to the store.
                await _appStateStore.Dispatch(
                    _actionCreator.HandleError(ex, "hellogenericerror")).ConfigureAwait(true);
            }
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button and clearing focus stops a second click or key press from
            // creating a second navigation.
            continueButton.IsEnabled = false;
            Keyboard.ClearFocus();

            switch (_remediationSource)
            {
                case RemediationSource.ValnovanWindows:
                    var confirmAccount = new ConfirmAccount(_appStateStore, _navigationService, _actionCreator);
                    _navigationService.SetNavigation(confirmAccount);
                    break;

                case RemediationSource.ValnovanMfa:
                    var mfaRequest = new MfaRequest(_appStateStore, _navigationService, _actionCreator);
                    _navigationService.SetNavigation(mfaRequest);
                    break;

                // Only the two remediation sources above can continue; any other value throws
                // here.
                default:
                    throw new Exception("Unexpected remediaiton source");
            }
        }

        private void SignInOptionsLinkText_Click(object sender, RoutedEventArgs e)
        {
            // Opens the system remediation for the WindowsHelloNotEnrolled entity, so the user can
            // enroll while this page keeps polling.
            var remediator = new Remediator(new ProcessService(null, null, null));
            remediator.RemediateEntity(RemediationEntity.WindowsHelloNotEnrolled);
        }

        private void StartSpinnerAnimation()
        {
            // Rotates the spinner one full turn per second, forever. Nothing animates if the
            // image's RenderTransform is not a RotateTransform, because of the null-conditional
            // call.
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = new Duration(TimeSpan.FromSeconds(1)),
                RepeatBehavior = RepeatBehavior.Forever
            };

            (spinnerImage.RenderTransform as System.Windows.Media.RotateTransform)?
                .BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, animation);
        }
    }
}
