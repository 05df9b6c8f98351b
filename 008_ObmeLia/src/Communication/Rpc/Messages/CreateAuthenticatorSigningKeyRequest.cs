/*
 * Data contract for a request that carries an application key, a user key and a keypair type. All
 * three members are marked Required, and both string keys are also checked by ValidStandardKey.
 */
using ObmeLia.DataAnnotations;
using ObmeLia.DesktopAuthenticator.Models;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class CreateAuthenticatorSigningKeyRequest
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
        public KeypairType KeypairType { get; set; }

    }
}
