/*
 * Bundles the IDs, enrollment URL, trace group and biometrics flag for enrolling an additional
 * keypair, storing each constructor argument unchanged in members inherited from EnrollmentData.
 */
namespace ObmeLia.DesktopAuthenticator.Models
{
    public class AuthenticatorAdditionalKeypairEnrollmentData : EnrollmentData
    {
        /// <summary>
        /// No argument is checked, so null keys or a null URL are stored as given.
        /// </summary>
        public AuthenticatorAdditionalKeypairEnrollmentData(System.Guid transactionId, string desktopAuthenticatorKey, string accountKey, string userKey, System.Uri enrollmentUrl, string requestTraceGroup, bool biometricsRequired)
        {
            TransactionId = transactionId;
            DesktopAuthenticatorKey = desktopAuthenticatorKey;
            AccountKey = accountKey;
            UserKey = userKey;
            EnrollmentUrl = enrollmentUrl;
            RequestTraceGroup = requestTraceGroup;
            BiometricsRequired = biometricsRequired;
        }
    }
}
