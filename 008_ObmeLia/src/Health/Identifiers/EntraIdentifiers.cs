/*
 * Carries a tenant GUID and a device GUID as a data contract whose members serialize under the
 * names tenant_id and device_id.
 */
using System;
using System.Runtime.Serialization;

namespace ObmeLia.Health.Identifiers
{
    [DataContract]
    public class EntraIdentifiers
    {
        Guid TenantID;
        Guid DeviceID;

        /// <summary>
        /// IsRequired makes DataContractSerializer reject input that lacks tenant_id; device_id
        /// below follows the same rule.
        /// </summary>
        [DataMember(Name = "tenant_id", IsRequired = true)]
        public Guid TenantId
        {
            get
            {
                return TenantID;
            }
            set
            {
                TenantID = value;
            }
        }

        [DataMember(Name = "device_id", IsRequired = true)]
        public Guid DeviceId
        {
            get
            {
                return DeviceID;
            }
            set
            {
                DeviceID = value;
            }
        }
    }
}
