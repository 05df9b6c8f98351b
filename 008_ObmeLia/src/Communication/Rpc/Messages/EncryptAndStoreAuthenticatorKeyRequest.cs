/*
 * Request contract with three required strings: ApplicationKey, UserKey and
 * DesktopAuthenticatorKey. Each is checked by ValidStandardKey, and the paired response type
 * carries only an ErrorMessage.
 */
using ObmeLia.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class EncryptAndStoreAuthenticatorKeyRequest
    {
        [DataMember]
        [Required]
        [ValidStandardKey]
        public string ApplicationKey { get; set; }

        [DataMember]
        [Required]
        [ValidStandardKey]
        public string UserKey { get; set; }

        [DataMember]
        [Required]
        [ValidStandardKey]
        public string DesktopAuthenticatorKey { get; set; }
    }
}
