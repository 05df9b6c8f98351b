/*
 * Holds an agent's service twice: as serialized data with a required name and optional user, PID
 * flag and process list, and as a definition with get-only properties set by constructors.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace ObmeLia.Configuration
{
    [DataContract]
    public class SecurityAgentServiceConfig
    {
        [Required]
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "user")]
        public string User { get; set; }

        /// <summary>
        /// When the key is absent from the data this stays at its default, false.
        /// </summary>
        [DataMember(Name = "lacks_main_service_pid")]
        public bool LacksMainServicePid { get; set; }

        [DataMember(Name = "processes")]
        public List<LinuxAgentServiceProcessConfig> Processes { get; set; }
    }

    public class SecurityAgentServiceDefinition
    {
        public string Name { get; }
        public string User { get; }
        public bool LacksMainServicePid { get; }
        public List<LinuxSecurityAgentServiceProcessDefinition> Processes { get; }

        /// <summary>
        /// Stores every argument as given, so Processes may be null on this path.
        /// </summary>
        public SecurityAgentServiceDefinition(string name, string user, bool lacksMainServicePid, List<LinuxSecurityAgentServiceProcessDefinition> processes)
        {
            Name = name;
            User = user;
            LacksMainServicePid = lacksMainServicePid;
            Processes = processes;
        }

        /// <summary>
        /// Fills defaults (user root, flag false, empty process list), so Processes is never null
        /// here.
        /// </summary>
        public SecurityAgentServiceDefinition(string name)
        {
            Name = name;
            User = "root";
            LacksMainServicePid = false;
            Processes = new List<LinuxSecurityAgentServiceProcessDefinition>();
        }
    }
}
