/*
 * Asks a remote endpoint whether an origin nonce is valid for a transaction by posting a JSON
 * payload, and reduces the outcome to a bool. The post is bounded by a timeout-driven cancellation
 * token and timed through CodeTimer for metrics. A non-success status, a cancellation or any
 * exception from the post is logged with FatalAndReport and gives false instead of propagating.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace ObmeLia.Web
{
    public class OriginNonceValidationService : IOriginNonceValidationService
    {
        private static readonly ILog logger = LogManager.GetLogger<OriginNonceValidationService>();

        private readonly IBaseHTTPClient client;
        private readonly IMetricReporter metricReporter;
        private readonly TimeSpan timeout;

        public OriginNonceValidationService(IBaseHTTPClient client, IMetricReporter metricReporter)
            : this(client, metricReporter, Constants.OriginNonceValidation.Timeout) { }

        /// <summary>
        /// Lets the timeout be passed directly; the public constructor passes the configured
        /// OriginNonceValidation timeout.
        /// </summary>
        internal OriginNonceValidationService(IBaseHTTPClient client, IMetricReporter metricReporter, TimeSpan timeout)
        {
            this.client = client;
            this.metricReporter = metricReporter;
            this.timeout = timeout;
        }

        public async Task<bool> ValidateNonceAgainstRemoteAsync(string originNonce, Guid transactionId, Uri validateUrl, bool consume)
        {
            // Starts true, and only the failure paths set it false, so any success status code
            // validates.
            var validationSuccessful = true;

            var payload = new ValidateNoncePayload(transactionId.ToString(), originNonce, consume);

            // Both are disposed after the try block, so the metric covers the whole request. The
            // token source starts its countdown here, when it is constructed.
            using (var timer = new CodeTimer(logger, metricReporter, MetricKeys.OriginNonceValidation))
            using (var cts = new CancellationTokenSource(timeout))
            {
                try
                {
                    var response = await client.PostJson(validateUrl, payload, cts.Token).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.FatalAndReport($"Origin was not validated: {(int)response.StatusCode}");
                        validationSuccessful = false;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Reports whether this token source requested cancellation, which tells a
                    // timeout apart from a cancellation with another source.
                    logger.FatalAndReport($"Origin validation was canceled after {timeout.TotalSeconds} seconds. Cancellation Requested: {cts.IsCancellationRequested}", ex);
                    validationSuccessful = false;
                }
                catch (Exception ex)
                {
                    logger.FatalAndReport("Unable to send the origin validation request", ex);
                    validationSuccessful = false;
                }
            }

            return validationSuccessful;
        }

        /// <summary>
        /// Serialized with the JSON names txid, origin_nonce and consume. The transaction id is
        /// sent as the Guid's default string form.
        /// </summary>
        [ DataContract ]
        private class ValidateNoncePayload
        {
            [ DataMember ( Name = "txid" ) ]
            public string TransactionId { get; private set; }

            [ DataMember ( Name = "origin_nonce" ) ]
            public string OriginNonce { get; private set; }

            [ DataMember ( Name = "consume" ) ]
            public bool Consume { get; private set; }

            public ValidateNoncePayload(string transactionId, string originNonce, bool consume)
            {
                TransactionId = transactionId;
                OriginNonce = originNonce;
                Consume = consume;
            }
        }
    }
}
