/*
 * Holds the data returned by an authenticator enrollment request; the constructor takes all eight
 * values at once and copies each into a property whose setter is private, so nothing outside the
 * class can change them after creation.
 */
using System;

namespace ObmeLia.DesktopAuthenticator.Models
{
    public class AuthenticatorEnrollmentResponseData
    {
        /// <summary>
        /// As a Guid value type this is never null, though Guid.Empty can be passed in.
        /// </summary>
        public Guid TransactionId { get; private set; }
        public string RequestTraceGroup { get; private set; }
        public string DesktopAuthenticatorKey { get; private set; }
        public string AccountKey { get; private set; }
        public string UserKey { get; private set; }
        public Uri ContinueRegistrationUrl { get; private set; }
        public bool Success { get; private set; }
        public string OriginNonce { get; private set; }

        /// <summary>
        /// No argument is checked, so null strings or a null Uri are stored as passed.
        /// </summary>
        public AuthenticatorEnrollmentResponseData(
            Guid transactionId,
            string requestTraceGroup,
            string desktopAuthenticatorKey,
            string accountKey,
            string userKey,
            Uri continueRegistrationUrl,
            bool success,
            string originNonce)
        {
            TransactionId = transactionId;
            RequestTraceGroup = requestTraceGroup;
            DesktopAuthenticatorKey = desktopAuthenticatorKey;
            AccountKey = accountKey;
            UserKey = userKey;
            ContinueRegistrationUrl = continueRegistrationUrl;
            Success = success;
            OriginNonce = originNonce;
        }
    }
}
