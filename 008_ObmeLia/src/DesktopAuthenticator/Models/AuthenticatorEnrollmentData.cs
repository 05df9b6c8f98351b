/*
 * Holds the details of one first enrollment of this device as an authenticator. The constructor
 * sets the three get-only properties declared here, along with members inherited from
 * EnrollmentData, so only the constructor can set the three.
 */
using System;

namespace ObmeLia.DesktopAuthenticator.Models
{
    /// <summary>
    /// A first enrollment of this device as an authenticator: the enrollment details plus the
    /// user and account it is for.
    /// </summary>
    public class AuthenticatorEnrollmentData : EnrollmentData
    {
        /// <summary>
        /// Stores every argument exactly as given, nulls included, with no checks.
        /// </summary>
        public AuthenticatorEnrollmentData(string username, Guid transactionId, string accountKey, string userKey,
            string desktopAuthenticatorKey, Uri enrollmentUrl, string requestTraceGroup, string accountName,
            bool isSilentEnroll, bool biometricsRequired, string originNonce)
        {
            Username = username;
            // The inherited members are set here rather than passed on, so the base is built with
            // its parameterless constructor.
            TransactionId = transactionId;
            AccountKey = accountKey;
            UserKey = userKey;
            DesktopAuthenticatorKey = desktopAuthenticatorKey;
            EnrollmentUrl = enrollmentUrl;
            RequestTraceGroup = requestTraceGroup;
            AccountName = accountName;
            IsSilentEnroll = isSilentEnroll;
            BiometricsRequired = biometricsRequired;
            OriginNonce = originNonce;
        }

        public string Username { get; }

        public string AccountName { get; }

        public bool IsSilentEnroll { get; }
    }
}
