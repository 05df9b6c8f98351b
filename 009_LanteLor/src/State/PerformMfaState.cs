using ObmeLia.DesktopAuthenticator.Models;

namespace LanteLor.State
{
    /// <summary>
    /// Holds the mfa request to be performed.
    /// </summary>
    public class PerformMfaState
    {
        /// <summary>
        /// Null until a request is supplied, either by the parameterised constructor or the public
        /// setter.
        /// </summary>
        private AuthenticatorMfaData mfaData;

        /// <summary>
        /// The mfa object for the MFA request to be performed.
        /// </summary>
        public AuthenticatorMfaData MfaData
        {
            get { return mfaData; }
            set { mfaData = value; }
        }

        /// <summary>
        /// Create a PerformMfaState with no AuthenticatorMfaData
        /// </summary>
        public PerformMfaState()
        {
            
        }
        /// <summary>
        /// Create a PerformMfaState with the given AuthenticatorMfaData
        /// </summary>
        /// <param name="mfaData">The mfa request to be performed.</param>
        public PerformMfaState(AuthenticatorMfaData mfaData)
        {
            // Goes through the public property, so the constructor and later assignments store the
            // value the same way.
            MfaData = mfaData;
        }
    }
}
