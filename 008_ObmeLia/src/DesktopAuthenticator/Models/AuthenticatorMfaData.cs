/*
 * Holds the details of one MFA request for the desktop authenticator: the transaction and trace
 * identifiers, account and user keys, the endpoint URL, display details about the integration and
 * request, and flags for biometrics, Windows Hello, keypair enrollment and silent enrollment. An
 * instance is built either from explicit values or by copying from an MfaRequestCommand. Values
 * with private setters are fixed once constructed, while those with internal setters can still be
 * assigned later by code in the same assembly.
 */
using System;
using ObmeLia.Command;

namespace ObmeLia.DesktopAuthenticator.Models
{
    public class AuthenticatorMfaData
    {
        public Guid TransactionId { get; private set; }

        public string RequestTraceGroup { get; private set; }

        public string AccountName { get; private set; }

        public string AccountKey { get; private set; }

        public string UserKey { get; private set; }

        public string DesktopAuthenticatorKey { get; private set; }

        public Uri MfaUrl { get; private set; }

        /// <summary>
        /// Only the command-based constructor sets this, and the setter is private, so an object
        /// made with the explicit-value constructor keeps it null for its whole life.
        /// </summary>
        public string CustomerColor { get; private set; }

        /// <summary>
        /// The internal setters here let same-assembly code fill in display details that the
        /// explicit-value constructor never assigns.
        /// </summary>
        public string IntegrationLogo { get; internal set; }

        public string IntegrationName { get; internal set; }

        public string Location { get; internal set; }

        public string UserName { get; internal set; }

        public DateTime MfaTime { get; internal set; }

        public bool BiometricsRequired { get; internal set; }

        public bool UseWindowsHello { get; internal set; }

        public bool NeedsAdditionalKeypairEnrollment { get; internal set; }

        public bool IsSilentEnroll { get; internal set; }

        public string OriginNonce { get; private set; }

        public AuthenticatorMfaData(Guid transactionId,
            string requestTraceGroup,
            string accountName,
            string accountKey,
            string userKey,
            string desktopAuthenticatorKey,
            Uri mfaUrl,
            bool biometricsRequired,
            bool useWindowsHello,
            bool needsAdditionalKeypairEnrollment = false,
            bool isSilentEnroll = false,
            string originNonce = null)
        {
            // CustomerColor, IntegrationLogo, IntegrationName, Location and UserName stay null and
            // MfaTime stays DateTime.MinValue; the optional flags default to false and OriginNonce
            // to null.
            TransactionId = transactionId;
            RequestTraceGroup = requestTraceGroup;
            AccountName = accountName;
            AccountKey = accountKey;
            UserKey = userKey;
            DesktopAuthenticatorKey = desktopAuthenticatorKey;
            MfaUrl = mfaUrl;
            BiometricsRequired = biometricsRequired;
            UseWindowsHello = useWindowsHello;
            NeedsAdditionalKeypairEnrollment = needsAdditionalKeypairEnrollment;
            IsSilentEnroll = isSilentEnroll;
            OriginNonce = originNonce;
        }

        public AuthenticatorMfaData(MfaRequestCommand mfaRequestCommand,
            string desktopAuthenticatorKey,
            bool useWindowsHello,
            bool needsAdditionalKeypairEnrollment = false)
        {
            TransactionId = mfaRequestCommand.TransactionId;
            RequestTraceGroup = mfaRequestCommand.RequestTraceGroup;
            AccountName = mfaRequestCommand.AccountName;
            AccountKey = mfaRequestCommand.AccountKey;
            UserKey = mfaRequestCommand.UserKey;
            DesktopAuthenticatorKey = desktopAuthenticatorKey;
            // The MFA URL comes from the command's EndpointHealthServUrl.
            MfaUrl = mfaRequestCommand.EndpointHealthServUrl;
            // IntegrationInfo and RequestInfo are dereferenced directly, so a command with either
            // one null throws NullReferenceException here.
            CustomerColor = mfaRequestCommand.IntegrationInfo.CustomerColor;
            IntegrationName = mfaRequestCommand.IntegrationInfo.Name;
            IntegrationLogo = mfaRequestCommand.IntegrationInfo.Logo;
            Location = mfaRequestCommand.RequestInfo.Location;
            UserName = mfaRequestCommand.RequestInfo.Username;
            MfaTime = mfaRequestCommand.RequestInfo.ParsedMfaTime;
            BiometricsRequired = mfaRequestCommand.BiometricsRequired;
            UseWindowsHello = useWindowsHello;
            // Unlike the other flags, keypair enrollment comes from the caller rather than the
            // command, and it defaults to false.
            NeedsAdditionalKeypairEnrollment = needsAdditionalKeypairEnrollment;
            IsSilentEnroll = mfaRequestCommand.IsSilentEnroll;
            OriginNonce = mfaRequestCommand.OriginNonce;
        }
    }
}
