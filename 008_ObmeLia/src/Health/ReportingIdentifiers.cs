using System.Runtime.Serialization;

namespace ObmeLia.Health
{
    /// <summary>
    /// The keys and ids the service files a report under. Members that are not set are left out of
    /// the message.
    /// </summary>
    [DataContract]
    public class ReportingIdentifiers
    {
        [DataMember(Name = "akey", EmitDefaultValue = false)]
        public string AKey { get; set; }

        [DataMember(Name = "ukey", EmitDefaultValue = false)]
        public string UKey { get; set; }

        [DataMember(Name = "compkey", EmitDefaultValue = false)]
        public string ComputerKey { get; set; }

        [DataMember(Name = "org_id", EmitDefaultValue = false)]
        public int OrgId { get; set; }

        [DataMember(Name = "user_id", EmitDefaultValue = false)]
        public int UserId { get; set; }

        [DataMember(Name = "valnovan_device_id", EmitDefaultValue = false)]
        public string ValnovanDeviceId { get; set; }

        [DataMember(Name = "ztna_id", EmitDefaultValue = false)]
        public string ZtnaId { get; set; }
    }
}
