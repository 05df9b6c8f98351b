/*
 * Base page for the authenticator screens: while a page is shown it hides the navigation menu
 * button, and when the page leaves it shows the button again. A derived page can turn on an
 * inactivity timeout by overriding the timeout property. Loading the page then starts a one-shot
 * timer, and unloading stops and disposes it. If the timer fires first, the page logs the
 * inactivity and dispatches the authenticator-timeout action to the store.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using Redux;
using LanteLor.Resources;
using LanteLor.State;

namespace LanteLor.Pages.DesktopAuthenticator
{
    public abstract class AuthenticatorPage : Page
    {
        private static ILog _logger;
        private readonly IStore<AppState> _appStateStore;
        private readonly INavigationService _navigationService;
        private readonly IActionCreator _actionCreator;

        private ITimer _inactivityTimer;
        /// <summary>
        /// The base returns null, so no timer is created unless a derived page overrides this with
        /// a number of seconds.
        /// </summary>
        protected virtual int? InactivityTimeoutSeconds
        {
            get
            {
                return null;
            }
        }

        public AuthenticatorPage(
            ILog logger,
            IStore<AppState> appStateStore,
            INavigationService navigationService,
            IActionCreator actionCreator)
        {
            _logger = logger;
            _appStateStore = appStateStore;
            _navigationService = navigationService;
            _actionCreator = actionCreator;

            this.Loaded += AuthenticatorPage_Loaded;
            this.Unloaded += AuthenticatorPage_Unloaded;
        }

        private void AuthenticatorPage_Loaded(object sender, RoutedEventArgs e)
        {
            _navigationService.HideMenuButton();

            // Create and start inactivity timer if inactivity timeout is
            // specified
            int? inactivityTimeoutSeconds = InactivityTimeoutSeconds;

            if (inactivityTimeoutSeconds.HasValue)
            {
                // The interval is in milliseconds, so 30 seconds becomes 30000. With AutoReset
                // false, the timer fires once per load instead of repeating.
                _inactivityTimer = new TimerAdapter
                {
                    Interval = inactivityTimeoutSeconds.Value * 1000,
                    AutoReset = false,
                };

                _inactivityTimer.Elapsed += InactivityTimer_Elapsed;
                _inactivityTimer.Start();
            }
        }

        private void AuthenticatorPage_Unloaded(object sender, RoutedEventArgs e)
        {
            _navigationService.ShowMenuButton();

            // Clean up inactivity timer if specified
            _inactivityTimer?.Stop();
            // The field keeps the disposed timer, but each later load replaces it with a new one
            // whenever a timeout is set.
            _inactivityTimer?.Dispose();
        }

        private async void InactivityTimer_Elapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            _logger.Info(Strings.UserInactive);
            await _appStateStore.Dispatch(_actionCreator.ProcessAuthenticatorTimeout());
        }
    }
}
