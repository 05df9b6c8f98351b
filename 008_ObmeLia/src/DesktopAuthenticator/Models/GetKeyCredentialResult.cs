/*
 * Carries the status of obtaining a Windows Hello KeyCredential, plus the credential itself when
 * one was obtained; the status-only constructor leaves Credential null.
 */
using Windows.Security.Credentials;

namespace ObmeLia.DesktopAuthenticator.Models
{
    public class GetKeyCredentialResult
    {
        public GetKeyCredentialResult(KeyCredentialStatus status)
        {
            Status = status;
        }

        public GetKeyCredentialResult(
            KeyCredentialStatus status,
            KeyCredential credential)
        {
            Status = status;
            Credential = credential;
        }

        public KeyCredentialStatus Status { get; set; }

        public KeyCredential Credential { get; set; }
    }
}
