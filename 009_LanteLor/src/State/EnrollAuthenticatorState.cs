/*
 * Holds the enrollment input and the enrollment response side by side as plain settable properties
 * with no validation, so code can keep both for later reads.
 */
using ObmeLia.DesktopAuthenticator.Models;

namespace LanteLor.State
{
    public class EnrollAuthenticatorState
    {
        private EnrollmentData _enrollmentData;
        public EnrollmentData EnrollmentData { get => _enrollmentData; set => _enrollmentData = value; }
        private AuthenticatorEnrollmentResponseData _enrollmentResponseData;
        public AuthenticatorEnrollmentResponseData EnrollmentResponseData { get => _enrollmentResponseData; set => _enrollmentResponseData = value; }
    }
}
