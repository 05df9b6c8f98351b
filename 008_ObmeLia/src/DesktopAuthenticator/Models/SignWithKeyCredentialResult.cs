/*
 * Pairs a KeyCredential status with a signature string; both properties are read-only after
 * construction, and the status-only constructor leaves Signature null.
 */
using Windows.Security.Credentials;

namespace ObmeLia.DesktopAuthenticator.Models
{
    public class SignWithKeyCredentialResult
    {
        public KeyCredentialStatus Status { get; }

        public string Signature { get; }

        public SignWithKeyCredentialResult(KeyCredentialStatus status, string signature)
        {
            Status = status;
            Signature = signature;
        }

        public SignWithKeyCredentialResult(KeyCredentialStatus status)
        {
            Status = status;
        }
    }
}
