/*
 * Data contracts for the registration RPC. The three keys are required on the wire and carry
 * validation attributes, while the missing-key flag is optional and defaults to false. Response
 * members give no DataMember Name, so they keep their property names on the wire, unlike the other
 * messages here.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.DataAnnotations;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class RegisterRequest
    {
        [Required, ValidStandardKey, DataMember(Name = "akey", IsRequired = true)]
        public string ApplicationKey { get; set; }

        [Required, ValidStandardKey, DataMember(Name = "ukey", IsRequired = true)]
        public string UserKey { get; set; }

        [Required, ValidStandardKey, DataMember(Name = "compkey", IsRequired = true)]
        public string ComputerKey { get; set; }

        [DataMember(Name = "is_computer_public_key_missing")]
        public bool IsComputerPublicKeyMissing { get; set; }
    }

    [DataContract]
    public class RegisterResponse : IRpcResponse
    {
        [DataMember]
        public string UserPublicKey { get; set; }

        [DataMember]
        public long UserKeypairCreationDuration { get; set; }

        [DataMember]
        public string ComputerPublicKey { get; set; }

        [DataMember]
        public long CompkeyEncryptionDuration { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
