using System;
using System.Collections.Generic;
using System.Globalization;

namespace ObmeLia.Command
{
    /// <summary>
    /// An MFA request for this device: who asks, from where, and for which integration.
    /// </summary>
    public class MfaRequestCommand
    {
        public MfaRequestCommand(Guid transactionId, string requestTraceGroup, string accountKey, string userKey,
            List<string> desktopAuthenticatorKeys, string accountName, Uri endpointHealthServUrl, MfaRequestInfo requestInfo,
            MfaRequestIntegrationInfo integrationInfo, bool biometricsRequired, bool isSilentEnroll, string originNonce = null)
        {
            TransactionId = transactionId;
            RequestTraceGroup = requestTraceGroup;
            AccountKey = accountKey;
            UserKey = userKey;
            DesktopAuthenticatorKeys = desktopAuthenticatorKeys;
            AccountName = accountName;
            EndpointHealthServUrl = endpointHealthServUrl;
            RequestInfo = requestInfo;
            IntegrationInfo = integrationInfo;
            BiometricsRequired = biometricsRequired;
            IsSilentEnroll = isSilentEnroll;
            OriginNonce = originNonce;
        }

        public Guid TransactionId { get; }

        public string RequestTraceGroup { get; }

        public string AccountKey { get; }

        public string UserKey { get; }

        public List<string> DesktopAuthenticatorKeys { get; }

        public string AccountName { get; }

        public Uri EndpointHealthServUrl { get; }

        public MfaRequestInfo RequestInfo { get; }

        public MfaRequestIntegrationInfo IntegrationInfo { get; }

        public bool BiometricsRequired { get; }

        public bool IsSilentEnroll { get; }

        public string OriginNonce { get; }

        /// <summary>
        /// Where and when the login that asks for MFA happened.
        /// </summary>
        public class MfaRequestInfo
        {
            public MfaRequestInfo(string location, string username, string mfaTime)
            {
                Location = location;
                Username = username;
                MfaTime = mfaTime;
            }

            public string Location { get; }

            public string Username { get; }

            public string MfaTime { get; }

            /// <summary>
            /// MfaTime read as a date, or DateTime.MinValue when it is empty or not a date.
            /// </summary>
            public DateTime ParsedMfaTime =>
                DateTime.TryParse(MfaTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var time) ? time : DateTime.MinValue;
        }

        /// <summary>
        /// How the integration that asks for MFA presents itself.
        /// </summary>
        public class MfaRequestIntegrationInfo
        {
            public MfaRequestIntegrationInfo(string name, string customerColor, string logo)
            {
                Name = name;
                CustomerColor = customerColor;
                Logo = logo;
            }

            public string Name { get; }

            public string CustomerColor { get; }

            public string Logo { get; }
        }
    }
}
