/*
 * Describes a request to sign a payload for the desktop authenticator. It names the application
 * and user, the keypair type to use, and the unsigned payload as Base64 text. No DataMember here
 * sets a Name, so each member goes on the wire under its property name.
 */
namespace ObmeLia.Communication.Rpc.Messages
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using DataAnnotations;
    using DesktopAuthenticator.Models;

    [DataContract]
    public class SignAuthenticatorPayloadRequest
    {
        private string applicationKey;

        private string userKey;

        private KeypairType keypairType;

        private string unsignedPayloadBase64;

        /// <summary>
        /// Both keys are Required and must pass ValidStandardKey, so validation rejects a request
        /// missing either one.
        /// </summary>
        [DataMember]
        [ValidStandardKey]
        [Required]
        public string ApplicationKey
        {
            get
            {
                return this.applicationKey;
            }

            set
            {
                this.applicationKey = value;
            }
        }

        [Required]
        [DataMember]
        [ValidStandardKey]
        public string UserKey
        {
            get
            {
                return this.userKey;
            }

            set
            {
                this.userKey = value;
            }
        }

        /// <summary>
        /// KeypairType is an enum value, not a reference, so it is never null; an unset value
        /// arrives as the enum's default.
        /// </summary>
        [DataMember]
        [Required]
        public KeypairType KeypairType
        {
            get
            {
                return this.keypairType;
            }

            set
            {
                this.keypairType = value;
            }
        }

        /// <summary>
        /// The payload travels as Base64 text, and nothing in this class checks that it decodes.
        /// </summary>
        [DataMember]
        [Required]
        public string UnsignedPayloadBase64
        {
            get
            {
                return this.unsignedPayloadBase64;
            }

            set
            {
                this.unsignedPayloadBase64 = value;
            }
        }
    }
}
