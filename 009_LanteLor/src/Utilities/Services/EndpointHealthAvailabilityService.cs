/*
 * Probes a health endpoint over HTTPS and records the outcome in the Redux store as a
 * ServerAvailability value, also adding or clearing a communication error banner.
 * CheckAndStoreAvailability first checks local network availability, then sends a GET through the
 * injected retry policy, maps the response or transport failure to Available or ServerUnavailable,
 * and hands the result to StoreServerAvailability. That method dispatches actions only when the
 * value differs from the state snapshot read at the start of the check.
 */
using LanteLor.Delegates;
using LanteLor.State;
using ObmeLia.Enums;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Web;
using Polly;
using Polly.Retry;
using Redux;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Action = LanteLor.State.Actions;

namespace LanteLor.Utilities.Services
{
    public class EndpointHealthAvailabilityService : IEndpointHealthAvailabilityService
    {
        private static readonly ILog Log = LogManager.GetLogger<EndpointHealthAvailabilityService>();

        private const string DefaultEndpointHealthHost = "endpoint-health.example";

        private readonly DispatcherInvoke<IAction> _dispatcherInvoke;
        private readonly IStore<AppState> _store;
        private readonly IBaseHTTPClient _httpClient;
        private readonly INetworkAvailabilityInterface _networkInterface;
        /// <summary>
        /// Wraps every GET made by CheckAndStoreAvailability; which results are retried, and how
        /// often, depends on how the policy was configured.
        /// </summary>
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;

        public EndpointHealthAvailabilityService(
            DispatcherInvoke<IAction> dispatcherInvoke,
            IStore<AppState> store,
            IBaseHTTPClient httpClient,
            INetworkAvailabilityInterface networkInterface,
            AsyncRetryPolicy<HttpResponseMessage> retryPolicy
        )
        {
            _dispatcherInvoke = dispatcherInvoke;
            _store = store;
            _httpClient = httpClient;
            _networkInterface = networkInterface;
            _retryPolicy = retryPolicy;
        }

        public async Task CheckAndStoreAvailability()
        {
            // Snapshot taken before any await; StoreServerAvailability compares against this copy,
            // not a fresh read.
            CommunicationAvailabilityState communicationAvailabilityState = _store.GetState().CommunicationAvailabilityState;
            // No request is sent without a network; NetworkUnavailable is stored and the method
            // returns early.
            if (!_networkInterface.GetIsNetworkAvailable())
            {
                Log.Warn("Unable to communicate with remote endpoint due to lack of network availability");
                this.StoreServerAvailability(communicationAvailabilityState, ServerAvailability.NetworkUnavailable);
                return;
            }

            string lastEndpointHealthHost = communicationAvailabilityState.LastEndpointHealthServHost ?? DefaultEndpointHealthHost;

            // Every path that reaches the final store call overwrites this with Available or
            // ServerUnavailable.
            ServerAvailability serverAvailability = ServerAvailability.NetworkUnavailable;

            Uri uri = new Uri("https://" + lastEndpointHealthHost + "/v1/signup-info");
            try
            {
                HttpResponseMessage httpResponseMessage = await _retryPolicy.ExecuteAsync(() => _httpClient.Get(uri));
                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    Log.Warn(string.Format("Unable to reach endpoint service {0}.  Received status code [{1}]", uri, httpResponseMessage.StatusCode));
                    serverAvailability = ServerAvailability.ServerUnavailable;
                }
                else
                {
                    serverAvailability = ServerAvailability.Available;
                }
            }
            catch (Exception e)
            {
                // Only HttpRequestException and WebException count as the server being
                // unreachable; any other exception propagates and nothing is stored.
                if (!(e is HttpRequestException) && !(e is WebException))
                {
                    throw;
                }
                Log.Warn(string.Format("Unable to reach endpoint service {0}", uri), e);
                serverAvailability = ServerAvailability.ServerUnavailable;
            }

            this.StoreServerAvailability(communicationAvailabilityState, serverAvailability);
        }

        private void StoreServerAvailability(CommunicationAvailabilityState existingState, ServerAvailability newServerAvailability)
        {
            // Skipping unchanged values keeps repeated checks from re-adding the banner or
            // re-dispatching the same state.
            if (!(existingState.EndpointHealthServAvailability == newServerAvailability))
            {
                _dispatcherInvoke(() => _store.Dispatch(new Action.EndpointHealthServAvailabilityChangeAction(newServerAvailability)));

                switch (newServerAvailability)
                {
                    case ServerAvailability.ServerUnavailable:
                        CommunicationErrorBannerItem item = new CommunicationErrorBannerItem();
                        _dispatcherInvoke(() => _store.Dispatch(new Action.ErrorBannerAddItemAction(item)));
                        break;
                    // Both Available and NetworkUnavailable clear every banner of the
                    // CommunicationErrorBannerItem type, so losing the network also removes a
                    // server-error banner.
                    default:
                        _dispatcherInvoke(() => _store.Dispatch(new Action.ErrorBannerClearItemTypeAction(typeof(CommunicationErrorBannerItem))));
                        break;
                }
            }
        }
    }
}
