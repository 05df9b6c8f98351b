using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    /// <summary>
    /// Asks for the device signing key of one ZTNA device id and organization.
    /// </summary>
    [DataContract]
    public class SseRegisterRequest
    {
        [DataMember]
        public int OrganizationId { get; set; }

        [DataMember]
        public string ZeroTrustNetworkAccessDeviceId { get; set; }

        [DataMember]
        public string ValnovanDeviceId { get; set; }
    }

    [DataContract]
    public class SseRegisterResponse : IRpcResponse
    {
        [DataMember]
        public string DevicePublicKey { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
