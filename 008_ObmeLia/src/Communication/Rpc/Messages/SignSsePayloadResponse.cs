using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    /// <summary>
    /// Asks for a payload to be signed with the device key and, when a key pair is named, with
    /// the enrollment key pair as well.
    /// </summary>
    [DataContract]
    public class SignSsePayloadRequest
    {
        [DataMember]
        public int OrganizationId { get; set; }

        [DataMember]
        public string ZeroTrustNetworkAccessDeviceId { get; set; }

        [DataMember]
        public string SecureClientEnrollKeypairName { get; set; }

        [DataMember]
        public string UnsignedPayloadBase64 { get; set; }
    }

    [DataContract]
    public class SignSsePayloadResponse : IRpcResponse
    {
        [DataMember]
        public string DeviceSignatureBase64 { get; set; }

        [DataMember]
        public string RegistrationSignatureBase64 { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
