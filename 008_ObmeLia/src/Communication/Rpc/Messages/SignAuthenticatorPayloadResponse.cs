/*
 * Returns the desktop authenticator signature as Base64 text, or an error message. Both travel
 * under the snake_case wire names set on their DataMember attributes.
 */
namespace ObmeLia.Communication.Rpc.Messages
{
    using System.Runtime.Serialization;

    [DataContract]
    public class SignAuthenticatorPayloadResponse : IRpcResponse
    {
        private string desktopAuthenticatorSignatureBase64;

        private string errorMessage;

        /// <summary>
        /// The wire name drops the Base64 suffix that the property name carries, so clients look
        /// for desktop_authenticator_signature.
        /// </summary>
        [DataMember(Name = "desktop_authenticator_signature")]
        public string DesktopAuthenticatorSignatureBase64
        {
            get
            {
                return this.desktopAuthenticatorSignatureBase64;
            }

            set
            {
                this.desktopAuthenticatorSignatureBase64 = value;
            }
        }

        /// <summary>
        /// Serialized as error_message, the same wire name GetReportingIdentifiersResponse uses.
        /// </summary>
        [DataMember(Name = "error_message")]
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }

            set
            {
                this.errorMessage = value;
            }
        }
    }
}
