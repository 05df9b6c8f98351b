/*
 * Request contract with two required strings, ApplicationKey and UserKey, each checked by
 * ValidStandardKey. It carries no keypair type and no key to store.
 */
using ObmeLia.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class DecryptAndRetrieveAuthenticatorKeyRequest
    {
        [DataMember]
        [Required]
        [ValidStandardKey]
        public string ApplicationKey { get; set; }

        [DataMember]
        [Required]
        [ValidStandardKey]
        public string UserKey { get; set; }
    }
}
