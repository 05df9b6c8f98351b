using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace ObmeLia.Command
{
    /// <summary>
    /// An MFA request for this device: who asks, from where, and for which integration. The
    /// service posts it as JSON.
    /// </summary>
    [DataContract]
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

        [DataMember(Name = "txid")]
        public Guid TransactionId { get; private set; }

        [DataMember(Name = "req_trace_group")]
        public string RequestTraceGroup { get; private set; }

        [DataMember(Name = "akey")]
        public string AccountKey { get; private set; }

        [DataMember(Name = "ukey")]
        public string UserKey { get; private set; }

        [DataMember(Name = "dakeys")]
        public List<string> DesktopAuthenticatorKeys { get; private set; }

        [DataMember(Name = "account_name")]
        public string AccountName { get; private set; }

        [DataMember(Name = "eh_serv_url")]
        public Uri EndpointHealthServUrl { get; private set; }

        [DataMember(Name = "request_info")]
        public MfaRequestInfo RequestInfo { get; private set; }

        [DataMember(Name = "integration_info")]
        public MfaRequestIntegrationInfo IntegrationInfo { get; private set; }

        [DataMember(Name = "biometrics_required")]
        public bool BiometricsRequired { get; private set; }

        [DataMember(Name = "is_silent_enroll")]
        public bool IsSilentEnroll { get; private set; }

        [DataMember(Name = "origin_nonce")]
        public string OriginNonce { get; private set; }

        /// <summary>
        /// Where and when the login that asks for MFA happened.
        /// </summary>
        [DataContract]
        public class MfaRequestInfo
        {
            public MfaRequestInfo(string location, string username, string mfaTime)
            {
                Location = location;
                Username = username;
                MfaTime = mfaTime;
            }

            [DataMember(Name = "location")]
            public string Location { get; private set; }

            [DataMember(Name = "username")]
            public string Username { get; private set; }

            [DataMember(Name = "mfa_time")]
            public string MfaTime { get; private set; }

            /// <summary>
            /// MfaTime read as a date, or DateTime.MinValue when it is empty or not a date.
            /// </summary>
            public DateTime ParsedMfaTime =>
                DateTime.TryParse(MfaTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var time) ? time : DateTime.MinValue;
        }

        /// <summary>
        /// How the integration that asks for MFA presents itself.
        /// </summary>
        [DataContract]
        public class MfaRequestIntegrationInfo
        {
            public MfaRequestIntegrationInfo(string name, string customerColor, string logo)
            {
                Name = name;
                CustomerColor = customerColor;
                Logo = logo;
            }

            [DataMember(Name = "name")]
            public string Name { get; private set; }

            [DataMember(Name = "customer_color")]
            public string CustomerColor { get; private set; }

            [DataMember(Name = "logo")]
            public string Logo { get; private set; }
        }
    }
}
