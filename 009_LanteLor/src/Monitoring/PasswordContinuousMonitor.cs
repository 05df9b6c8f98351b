/*
 * Keeps the password-set flag in the Redux app state in step with a live reading from the password
 * service, checking on a fixed interval set by the base poller. Each poll stops early if a
 * registry setting disables the check or the user is not a domain user. Otherwise it compares the
 * stored flag with the live value and dispatches a PasswordStateChangeAction only when they
 * differ. ClearState dispatches the same action with a null value, and every dispatch is handed to
 * the injected dispatcher delegate rather than made on the store directly.
 */
using System.Threading.Tasks;
using LanteLor.Delegates;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Redux;

namespace LanteLor.Monitoring
{
    public class PasswordContinuousMonitor : ContinuousMonitorPoller
    {
        private static readonly ILog Log = LogManager.GetLogger<PasswordContinuousMonitor>();

        /// <summary>
        /// Passed to the base poller as its interval, together with the optional timer.
        /// </summary>
        private const int PollingInterval = 30000;

        // Services
        private readonly IStore<AppState> _appStateStore;
        private readonly IUserService _userService;
        private readonly IPasswordService _passwordService;
        private readonly IRegistryService _registryService;

        // Delegates
        private readonly DispatcherInvoke<IAction> _dispatcherInvoke;

        protected override string MonitorName => "Password";

        public PasswordContinuousMonitor(IStore<AppState> appStateStore, 
                                         IPasswordService passwordService,
                                         IRegistryService registryService,
                                         IUserService userService,
                                         DispatcherInvoke<IAction> dispatcherInvoke,
                                         ITimer timer = null) : base(Log, PollingInterval, timer)
        {
            _appStateStore = appStateStore;
            _passwordService = passwordService;
            _registryService = registryService;
            _userService = userService;
            _dispatcherInvoke = dispatcherInvoke;
        }

        protected override void OnStart()
        {
            if (!_userService.IsDomainUser())
            {
                Log.Debug($"{nameof(PasswordContinuousMonitor)}, not a domain user, skipping monitoring");
                return;
            }

            var entraIds = _appStateStore.GetState().ContinuousHealthState.EntraIdentifiers;
            // The null-conditional treats a missing EntraIdentifiers object the same as a missing
            // TenantId.
            if (entraIds?.TenantId == null)
            {
                Log.Debug($"{nameof(PasswordContinuousMonitor)}, EntraIDs are empty, skipping monitoring");
                return;
            }
        }

        protected override Task OnPoll()
        {
            // The registry check runs before the domain-user check, so a disabled check skips the
            // user lookup on every poll.
            if (RegistryUtilities.IsPasswordCheckDisabled(_registryService))
            {
                Log.Debug($"{nameof(PasswordContinuousMonitor)}, monitoring is disabled");
                return Task.CompletedTask;
            }

            if (!_userService.IsDomainUser())
            {
                Log.Debug($"{nameof(PasswordContinuousMonitor)}, not a domain user, skipping monitoring");
                return Task.CompletedTask;
            }

            var lastInCloudPasswordState = _appStateStore.GetState().ContinuousHealthState.IsPasswordSet;

            // Check password state sync with Cloud
            var isPasswordSet = _passwordService.IsPasswordSet();

            // A stored null, as left by ClearState, never equals a live true or false, so the
            // first poll after clearing always dispatches.
            if (lastInCloudPasswordState == isPasswordSet)
            {                
                return Task.CompletedTask;
            }

            Log.Debug($"{nameof(PasswordContinuousMonitor)} password state updated to {isPasswordSet}");
            var action = new PasswordStateChangeAction(isPasswordSet, true);
            // The action is built outside the lambda, so the delegate dispatches this exact
            // instance whenever it runs.
            _dispatcherInvoke(() => _appStateStore.Dispatch(action));

            return Task.CompletedTask;
        }

        protected override void ClearState()
        {
            // Resets the stored flag to null, so the next poll counts any reading as a change.
            var action = new PasswordStateChangeAction(null, false);
            _dispatcherInvoke(() => _appStateStore.Dispatch(action));
        }
    }
}
