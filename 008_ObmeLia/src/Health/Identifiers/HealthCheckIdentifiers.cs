/*
 * Holds a set of machine, user and management-agent identifiers gathered for a health check, as a
 * data contract for serialization. Each value sits in a private field behind a property that
 * anyone can read but only code in the same assembly can assign. The serialized key for each
 * member comes from the Name on its DataMember attribute, not from the property name. Every member
 * starts unset (null), so a consumer must expect any identifier to be missing. Two members are
 * nested identifier objects rather than strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ObmeLia.Health.Identifiers {

    /// <summary>
    /// Under a data contract only members marked with DataMember are serialized; the attributes sit
    /// on the properties, so the private fields are never serialized on their own.
    /// </summary>
    [DataContract()]
    public class HealthCheckIdentifiers {

        /// <summary>
        /// Each field is initialised to its type's default, which is null for the strings and
        /// nested objects, so an identifier that is never assigned stays null.
        /// </summary>
        private string cpu_id = default(string);

        private string machine_guid = default(string);

        private string domain_sid = default(string);

        private string computer_sid = default(string);

        private string os_user_id = default(string);

        private string intune_id = default(string);

        /// <summary>
        /// This nested object is stored by reference as given and is not built or checked here.
        /// </summary>
        private global::ObmeLia.Health.Identifiers.FoundIntuneIdentifiers found_intune_ids = default(global::ObmeLia.Health.Identifiers.FoundIntuneIdentifiers);

        private string amp_guid = default(string);

        private string workspace_one_client_id = default(string);

        /// <summary>
        /// A nullable Guid keeps "no value found" distinct from an all-zero Guid, which a plain
        /// Guid could not express.
        /// </summary>
        private System.Nullable<System.Guid> windows_computer_system_product_id = default(Nullable<Guid>);

        private string crowdstrike_agent_id = default(string);

        private global::ObmeLia.Health.Identifiers.EntraIdentifiers entra = default(global::ObmeLia.Health.Identifiers.EntraIdentifiers);

        [global::System.Runtime.Serialization.DataMemberAttribute(Name="cpu_id")]
        public string CpuId {
            get {
                return this.cpu_id;
            }
            // The internal setter lets code outside the assembly read an identifier but not change
            // it.
            internal set {
                this.cpu_id = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Name="machine_guid")]
        public string MachineGuid {
            get {
                return this.machine_guid;
            }
            internal set {
                this.machine_guid = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Name="domain_sid")]
        public string DomainSid {
            get {
                return this.domain_sid;
            }
            internal set {
                this.domain_sid = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Name="computer_sid")]
        public string ComputerSid {
            get {
                return this.computer_sid;
            }
            internal set {
                this.computer_sid = value;
            }
        }

        /// <summary>
        /// The property name differs from both its field and its serialized key, which stay
        /// os_user_id; renaming the property leaves the serialized form unchanged.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute(Name="os_user_id")]
        public string UserSid {
            get {
                return this.os_user_id;
            }
            internal set {
                this.os_user_id = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Name="intune_id")]
        public string IntuneId {
            get {
                return this.intune_id;
            }
            internal set {
                this.intune_id = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Name="found_intune_ids")]
        public global::ObmeLia.Health.Identifiers.FoundIntuneIdentifiers FoundIntuneIdentifiers {
            get {
                return this.found_intune_ids;
            }
            internal set {
                this.found_intune_ids = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Name="amp_guid")]
        public string AmpGuid {
            get {
                return this.amp_guid;
            }
            internal set {
                this.amp_guid = value;
            }
        }

        /// <summary>
        /// The serialized key omadm_device_client_id matches neither this property's name nor its
        /// field's name, so anything reading the serialized data must look for that key.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute(Name="omadm_device_client_id")]
        public string WorkspaceOneClientId {
            get {
                return this.workspace_one_client_id;
            }
            internal set {
                this.workspace_one_client_id = value;
            }
        }

        /// <summary>
        /// When this has no value, the member serializes as null rather than as a Guid string.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute(Name="windows_computer_system_product_id")]
        public System.Nullable<System.Guid> WindowsComputerSystemProductId {
            get {
                return this.windows_computer_system_product_id;
            }
            internal set {
                this.windows_computer_system_product_id = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Name="crowdstrike_agent_id")]
        public string CrowdstrikeAgentId {
            get {
                return this.crowdstrike_agent_id;
            }
            internal set {
                this.crowdstrike_agent_id = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Name="entra")]
        public global::ObmeLia.Health.Identifiers.EntraIdentifiers EntraIdentifiers {
            get {
                return this.entra;
            }
            internal set {
                this.entra = value;
            }
        }
    }
}
