/*
 * Periodically asks the endpoint health availability service to check and store availability,
 * using the 3600000 interval given to the base poller. The monitor compares nothing itself,
 * because the service call does all the polling work. ClearState resets availability to null
 * through the dispatcher delegate.
 */
using System.Threading.Tasks;
using LanteLor.Utilities.Services;
using ObmeLia.Logging;
using Redux;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using LanteLor.State;
using LanteLor.State.Actions;
using LanteLor.Delegates;

namespace LanteLor.Monitoring
{
    public class EndpointHealthServContinuousMonitor : ContinuousMonitorPoller
    {
        private static readonly ILog Log = LogManager.GetLogger<EndpointHealthServContinuousMonitor>();
        private readonly DispatcherInvoke<IAction> _dispatcherInvoke;
        private readonly IStore<AppState> _store;
        private readonly IEndpointHealthAvailabilityService _endpointHealthavailabilityService;

        protected override string MonitorName => nameof(EndpointHealthServContinuousMonitor);
        public EndpointHealthServContinuousMonitor(
            IStore<AppState> store,
            DispatcherInvoke<IAction> dispatcherInvoke,
            IEndpointHealthAvailabilityService endpointHealthAvailabilityService,
            ITimer timer = null) : base(Log, 3600000, timer)
        {
            _store = store;
            _dispatcherInvoke = dispatcherInvoke;
            _endpointHealthavailabilityService = endpointHealthAvailabilityService;
        }

        protected override void ClearState()
        {
            // A null availability marks the value as unknown when the monitor clears its state.
            var action = new EndpointHealthServAvailabilityChangeAction(null);
            _dispatcherInvoke(() => _store.Dispatch(action));
        }

        protected override Task OnPoll()
        {
            // The service's task is returned rather than awaited here, so any exception it raises
            // surfaces to whatever awaits OnPoll in the base poller.
            return _endpointHealthavailabilityService.CheckAndStoreAvailability();
        }
    }
}
