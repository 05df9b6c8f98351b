/*
 * Declares the desktop authenticator workflow: confirming, cancelling and completing enrollment,
 * sending an MFA response, picking the stored key that matches a list of valid keys, and checking
 * Windows Hello availability, support and signing keys. Every member but WasVDDAEnrolled returns a
 * Task. ConfirmEnrollment's status is nullable, so callers must handle a null result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObmeLia.DesktopAuthenticator.Models;
using Windows.Security.Credentials;

namespace ObmeLia.DesktopAuthenticator.Services
{
    public interface IDesktopAuthenticatorService
    {
        Task<KeyCredentialStatus?> ConfirmEnrollment(EnrollmentData enrollmentData);
        Task CancelEnrollment(EnrollmentData enrollmentData);
        Task CompleteEnrollment(AuthenticatorEnrollmentResponseData enrollmentData);
        Task<MfaResponse> SendMfaResponse(AuthenticatorMfaData mfaData, MfaResponse mfaResponse);
        Task<string> RetrieveMatchingDesktopAuthenticatorKey(string accountKey, string userKey, IEnumerable<string> validDesktopAuthenticatorKeys);
        Task<bool> IsWindowsHelloAvailable();
        Task<bool> IsWindowsHelloSupported();
        Task<bool> HasWindowsHelloSigningKey(string accountKey, string userKey);
        bool WasVDDAEnrolled(string accountKey, string userKey);
    }
}
