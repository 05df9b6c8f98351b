/*
 * Holds the reply to a reporting identifiers request: a computer key and a desktop authenticator
 * key, each paired with a decryption duration, plus an error message. DataContract serialization
 * writes each member under the explicit Name on its DataMember, so the wire names, not the
 * property names, form the contract clients read.
 */
namespace ObmeLia.Communication.Rpc.Messages
{
    using System.Runtime.Serialization;

    [DataContract]
    public class GetReportingIdentifiersResponse : IRpcResponse
    {
        private string computerKey;

        private long computerKeyDecryptionDuration;

        private string desktopAuthenticatorKey;

        private long dakeyDecryptionDuration;

        private string errorMessage;

        /// <summary>
        /// Clients read this value as compkey, so changing the Name here breaks existing readers
        /// even if the property keeps its name.
        /// </summary>
        [DataMember(Name = "compkey")]
        public string ComputerKey
        {
            get
            {
                return this.computerKey;
            }

            set
            {
                this.computerKey = value;
            }
        }

        /// <summary>
        /// Serialized as compkey_decryption_duration. Being a non-nullable long, it reads 0 when
        /// nothing sets it.
        /// </summary>
        [DataMember(Name = "compkey_decryption_duration")]
        public long ComputerKeyDecryptionDuration
        {
            get
            {
                return this.computerKeyDecryptionDuration;
            }

            set
            {
                this.computerKeyDecryptionDuration = value;
            }
        }

        /// <summary>
        /// The property name spells out DesktopAuthenticatorKey, but the wire name is the short
        /// dakey.
        /// </summary>
        [DataMember(Name = "dakey")]
        public string DesktopAuthenticatorKey
        {
            get
            {
                return this.desktopAuthenticatorKey;
            }

            set
            {
                this.desktopAuthenticatorKey = value;
            }
        }

        /// <summary>
        /// Serialized as dakey_decryption_duration and, like the computer key's duration, defaults
        /// to 0 when unset.
        /// </summary>
        [DataMember(Name = "dakey_decryption_duration")]
        public long DakeyDecryptionDuration
        {
            get
            {
                return this.dakeyDecryptionDuration;
            }

            set
            {
                this.dakeyDecryptionDuration = value;
            }
        }

        /// <summary>
        /// Serialized as error_message, the same wire name the signature response uses.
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
