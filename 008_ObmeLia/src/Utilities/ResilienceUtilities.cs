using System.Net.Http;
using ObmeLia.Configuration;
using Polly;
using Polly.Retry;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// The retry policies the services are built with.
    /// </summary>
    public static class ResilienceUtilities
    {
        private const int RpcRetries = 3;
        private static readonly TimeSpan RpcRetryDelay = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Retries opening a named-pipe connection while the server is busy or not yet listening.
        /// </summary>
        public static AsyncRetryPolicy GetRpcConnectionRetryPolicy()
        {
            return Policy.Handle<IOException>().Or<TimeoutException>()
                .WaitAndRetryAsync(RpcRetries, _ => RpcRetryDelay);
        }

        /// <summary>
        /// Retries a request to the trusted-peer message broker that failed on its transport.
        /// </summary>
        public static AsyncRetryPolicy GetTrustedPeerRpcRequestRetryPolicy()
        {
            return Policy.Handle<IOException>().Or<TimeoutException>()
                .WaitAndRetryAsync(RpcRetries, _ => TimeSpan.FromSeconds(Constants.TrustedPeerMessaging.TrustedPeerMessageBrokerConnectRetryInterval));
        }

        public static AsyncRetryPolicy<HttpResponseMessage> GetSecurityAgentDefinitionsRetryPolicy()
        {
            return GetHttpRetryPolicy(Constants.Retry.AgentDefinitions.MaximumRetries, Constants.Retry.AgentDefinitions.DelayInMillis);
        }

        public static AsyncRetryPolicy<HttpResponseMessage> GetHealthReportRetryPolicy()
        {
            return GetHttpRetryPolicy(Constants.Retry.HealthReport.MaximumRetries, Constants.Retry.HealthReport.DelayInMillis);
        }

        /// <summary>
        /// Retries network failures, timeouts and server errors (5xx); any other answer is final.
        /// </summary>
        private static AsyncRetryPolicy<HttpResponseMessage> GetHttpRetryPolicy(int retries, int delayInMillis)
        {
            return Policy<HttpResponseMessage>
                .Handle<HttpRequestException>()
                .Or<TaskCanceledException>()
                .OrResult(response => (int)response.StatusCode >= 500)
                .WaitAndRetryAsync(retries, _ => TimeSpan.FromMilliseconds(delayInMillis));
        }
    }
}
