using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;


namespace ObmeLia.Health
{
    /**
     *  Intune identifiers found in the Windows registry
     *  The registry path "HKLM\SOFTWARE\Microsoft\Enrollments" may contain one or more Intune Ids.
     *  The Autopilot registry path "HKLM\CurrentControlSet\Control\CloudDomainJoin\TenantInfo" should only have one Id.
     */
    [DataContract]
    public class FoundIntuneIdentifiers
    {
        /// <summary>
        /// Ids found under Enrollments
        /// </summary>
        [DataMember(Name = "enrollments")]
        public string EnrollmentsId { get; internal set; }

        /// <summary>
        /// Id found under Autopilot
        /// </summary>
        [DataMember(Name = "autopilot")]
        public string AutoPilotId { get; internal set; }
    }

    /**
     *  Additional identifiers to use to reduce attestation ( e.g. Windows Autopilot devices ).
     */
    [DataContract]
    public class HealthCheckIdentifiers
    {
        /// <summary>
        /// CPU Identifier
        /// </summary>
        [DataMember(Name = "cpu_id")]
        public string CpuId { get; internal set; }

        /// <summary>
        /// Machine GUID on Windows
        /// </summary>
        [DataMember(Name = "machine_guid")]
        public string MachineGuid { get; internal set; }

        /// <summary>
        /// Domain SID
        /// </summary>
        [DataMember(Name = "domain_sid")]
        public string DomainSid { get; internal set; }

        /// <summary>
        /// Computer SID (Local Identifier)
        /// </summary>
        [DataMember(Name = "computer_sid")]
        public string ComputerSid { get; internal set; }

        /// <summary>
        /// User SID 
        /// </summary>
        [DataMember(Name = "os_user_id")]
        public string UserSid { get; internal set; }

        /// <summary>
        /// Intune Identifier for Legacy Devices
        /// </summary>
        [DataMember(Name = "intune_id")]
        public string IntuneId { get; internal set; }

        /// <summary>
        /// A collection of Intune Identifiers found through discovery of the Enrollments and Autopilot registry path
        /// </summary>
        [DataMember(Name = "found_intune_ids")]
        public FoundIntuneIdentifiers FoundIntuneIdentifiers { get; internal set; }

        /// <summary>
        /// AMP Identifier
        /// </summary>
        [DataMember(Name = "amp_guid")]
        public string AmpGuid { get; internal set; }

        /// <summary>
        /// Workspace One OMADM Device Client Identifier
        /// </summary>
        [DataMember(Name = "omadm_device_client_id")]
        public string WorkspaceOneClientId { get; internal set; }

        /// <summary>
        /// Windows Computer System Product Id ( Hardware Product Id )
        /// </summary>
        [DataMember(Name = "windows_computer_system_product_id")]
        public System.Guid? WindowsComputerSystemProductId { get; internal set; }

        /// <summary>
        /// Crowdstrike Falcon Agent Id
        /// </summary>
        [DataMember(Name = "crowdstrike_agent_id")]
        public string CrowdstrikeAgentId { get; internal set; }
    }
}
