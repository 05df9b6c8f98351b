/*
 * Checks a request's origin nonce before the request goes on: the route is the last URL path
 * segment, and the JSON body must supply a nonce, a transaction GUID and a route-specific service
 * URL. From these it builds a validation URL and passes all three to a remote validation service.
 * A missing or malformed field either lets the request through or is rejected with 400, depending
 * on the require flag. A nonce the service does not accept gives 403.
 */
using System;
using System.Net.Http;
using System.Text;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Web;

namespace ObmeLia.Communication.RouteOptions
{
    /// <summary>
    /// Enforcement that reads the request body, so it reports RequiresRequestBody as true.
    /// </summary>
    public class OriginNonceEnforcement : IRouteOptionEnforcement
    {
        private static readonly ILog logger = LogManager.GetLogger<OriginNonceEnforcement>();
        /// <summary>
        /// Accepts 32 to 1024 characters, using only ASCII letters, digits, underscore and hyphen;
        /// anchors keep out any extra text.
        /// </summary>
        private static readonly Regex NonceFormat = new Regex(
            "^[A-Za-z0-9_-]{32,1024}$",
            RegexOptions.Compiled);
        /// <summary>
        /// The body names its service URL differently per route, so this maps the last path segment
        /// to the JSON property to read. A route not listed here never yields a validation URL.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> ServiceUrlKeysByRoute = new Dictionary<string, string>
        {
            { "report", "eh_service_url" },
            { "mfa", "eh_serv_url" },
            { "authenticator_timeout", "eh_serv_url" },
            { "bluetooth-advertisement", "eh_serv_url" },
            { "open_system_browser", "eh_serv_url" },
            { "register", "url" },
            { "enroll_authenticator", "enroll_url" },
            { "enroll_authenticator_response", "continue_url" },
        };
        /// <summary>
        /// Only these routes ask the service to consume the nonce when it validates it; the rest
        /// validate without consuming.
        /// </summary>
        private static readonly ISet<string> ConsumeOnValidateRoutes = new HashSet<string>
        {
            "bluetooth-advertisement",
            "open_system_browser",
        };

        private readonly IOriginNonceValidationService validationService;
        private readonly bool featureValidateOriginNonce;
        /// <summary>
        /// When false, a body lacking usable nonce data is let through instead of rejected.
        /// </summary>
        private readonly bool featureRequireOriginNonce;

        public bool RequiresRequestBody { get { return true; } }

        /// <summary>
        /// Leaves both feature flags off, so missing or malformed nonce data never blocks a
        /// request; only a nonce the service does not accept does.
        /// </summary>
        public OriginNonceEnforcement(IOriginNonceValidationService validationService)
        {
            this.validationService = validationService;
            featureRequireOriginNonce = false;
            featureValidateOriginNonce = false;
        }

        /// <summary>
        /// Lets callers inside the assembly set the feature flags directly.
        /// </summary>
        internal OriginNonceEnforcement(IOriginNonceValidationService validationService, bool featureValidateOriginNonce, bool featureRequireOriginNonce)
        {
            this.validationService = validationService;
            this.featureValidateOriginNonce = featureValidateOriginNonce;
            this.featureRequireOriginNonce = featureRequireOriginNonce;
        }

        /// <summary>
        /// Applies Origin Nonce validation based on the request body. Throws an exception if validation
        /// fails and the request should not continue.
        /// </summary>
        public async Task Enforce(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            // For a path ending in "/report" the last segment is "report"; a trailing slash gives
            // "report/", which matches no map entry.
            var route = request.Url?.Segments.LastOrDefault();
            var validationParams = GetValidationParams(request, route);

            // Null means the params could not be built and the require flag is off, so the request
            // continues without a check.
            if (validationParams == null)
            {
                return;
            }

            if (!await validationService.ValidateNonceAgainstRemoteAsync(
                validationParams.OriginNonce,
                validationParams.TransactionId,
                validationParams.ValidateUrl,
                consume: ConsumeOnValidateRoutes.Contains(route)))
            {
                // A 403 here means the fields were well formed but the remote service did not
                // accept the nonce.
                throw new HttpListenerException(403, "Origin nonce was not validated");
            }
        }

        /// <summary>
        /// Always throws: the check needs the JSON body, which a bare URI does not carry.
        /// </summary>
        public void Enforce(Uri requestUri)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs the parsers in order and stops at the first failure, which goes to
        /// RejectIfNonceRequired with its own reason. It returns either null or fully filled
        /// params.
        /// </summary>
        private ValidationParams GetValidationParams(IHttpListenerRequest request, string route)
        {
            JsonDocument json;
            if (!TryDeserializeJsonBody(request, out json))
            {
                return RejectIfNonceRequired("no readable json body", route);
            }

            // The document is disposed on return; this is fine because the nonce string, Guid and
            // Uri copied out do not depend on it.
            using (json)
            {
                string originNonce;
                if (!TryParseOriginNonce(json.RootElement, out originNonce))
                {
                    return RejectIfNonceRequired("no valid origin nonce", route);
                }

                Guid transactionId;
                if (!TryParseTransactionId(json.RootElement, out transactionId))
                {
                    return RejectIfNonceRequired("no txid", route);
                }

                Uri validateUrl;
                if (!TryGetValidateUrl(json.RootElement, route, out validateUrl))
                {
                    return RejectIfNonceRequired("no service url", route);
                }

                return new ValidationParams(originNonce, transactionId, validateUrl);
            }
        }

        /// <summary>
        /// Depending on the Origin Nonce Enforcement feature settings, either log a failure to validate
        /// the origin nonce or throw an exception that will be returned to the caller.
        /// </summary>
        /// <returns>
        /// Null if the feature settings dictate that the caller should continue in the case that the
        /// nonce validity could not be determined.
        /// </returns>
        private ValidationParams RejectIfNonceRequired(string reason, string route)
        {
            // With the flag off every failure is silent and the caller skips validation.
            if (!featureRequireOriginNonce)
            {
                return null;
            }

            // Logs the route and reason, then sends the reason back as the message of a 400.
            logger.Error("Rejecting " + route + ": " + reason);
            throw new HttpListenerException(400, reason);
        }

        /// <summary>
        /// Any parse exception, such as empty or invalid JSON, gives false, as does a root that is
        /// not an object.
        /// </summary>
        private static bool TryDeserializeJsonBody(IHttpListenerRequest request, out JsonDocument json)
        {
            json = null;

            try
            {
                // Reads the request's input stream to the end.
                json = JsonDocument.Parse(request.InputStream);
                return json.RootElement.ValueKind == JsonValueKind.Object;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool TryParseOriginNonce(JsonElement json, out string originNonce)
        {
            originNonce = null;

            JsonElement originNonceElement;
            if (!json.TryGetProperty("origin_nonce", out originNonceElement))
            {
                return false;
            }

            if (originNonceElement.ValueKind != JsonValueKind.String)
            {
                return false;
            }

            // A JSON null is already ruled out by the kind check above, but an empty string still
            // needs rejecting.
            var originNonceString = originNonceElement.GetString();
            if (string.IsNullOrEmpty(originNonceString))
            {
                return false;
            }

            // The regex also enforces the minimum length, so a short nonce such as "abc" fails
            // here.
            if (!NonceFormat.IsMatch(originNonceString))
            {
                return false;
            }

            originNonce = originNonceString;
            return true;
        }

        private static bool TryParseTransactionId(JsonElement json, out Guid transactionId)
        {
            transactionId = Guid.Empty;

            JsonElement txidElement;
            if (!json.TryGetProperty("txid", out txidElement))
            {
                return false;
            }

            if (txidElement.ValueKind != JsonValueKind.String)
            {
                return false;
            }

            // Guid.TryParse accepts the usual formatted forms; anything else leaves Guid.Empty and
            // returns false.
            return Guid.TryParse(txidElement.GetString(), out transactionId);
        }

        private static bool TryGetValidateUrl(JsonElement json, string route, out Uri validateUrl)
        {
            validateUrl = null;

            // A request URL with no segments gives a null route, which cannot be looked up.
            if (route == null)
            {
                return false;
            }

            // Look up the configured service url key for the route since the JSON body does not have a
            // consistent property.
            string serviceUrlKey;
            if (!ServiceUrlKeysByRoute.TryGetValue(route, out serviceUrlKey))
            {
                return false;
            }

            JsonElement urlElement;
            if (!json.TryGetProperty(serviceUrlKey, out urlElement))
            {
                return false;
            }

            if (urlElement.ValueKind != JsonValueKind.String)
            {
                return false;
            }

            Uri requestUri;
            // Relative URLs are rejected, so the host always comes from the body.
            if (!Uri.TryCreate(urlElement.GetString(), UriKind.Absolute, out requestUri))
            {
                return false;
            }

            // The host is checked both before and after the rewrite.
            if (!WebUtilities.IsValidValnovanUri(requestUri))
            {
                return false;
            }

            // Keeps the scheme, host and port from the service URL, replaces the path with
            // /v1/nonce/validate, and drops any query and fragment.
            var uriBuilder = new UriBuilder(requestUri)
            {
                Path = "/v1/nonce/validate",
                Query = string.Empty,
                Fragment = string.Empty
            };

            validateUrl = uriBuilder.Uri;

            // The rewritten URL must also pass the check, or no validation URL is returned.
            return WebUtilities.IsValidValnovanUri(validateUrl);
        }

        /// <summary>
        /// Contains properties that are used to validate the nonce.
        /// </summary>
        private sealed class ValidationParams
        {
            /// <summary>
            /// The nonce returned by the service.
            /// </summary>
            public string OriginNonce { get { return originNonce; } }

            /// <summary>
            /// The transaction ID from any messages where this nonce is expected.
            /// </summary>
            public Guid TransactionId { get { return transactionId; } }

            /// <summary>
            /// URL for the validation service.
            /// </summary>
            public Uri ValidateUrl { get { return validateUrl; } }

            private readonly string originNonce;
            private readonly Guid transactionId;
            private readonly Uri validateUrl;

            /// <summary>
            /// Values are stored as given; GetValidationParams only builds this after every field
            /// has parsed.
            /// </summary>
            public ValidationParams(string originNonce, Guid transactionId, Uri validateUrl)
            {
                this.originNonce = originNonce;
                this.transactionId = transactionId;
                this.validateUrl = validateUrl;
            }
        }
    }
}
