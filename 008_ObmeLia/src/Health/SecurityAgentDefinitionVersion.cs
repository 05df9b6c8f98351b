using System.Runtime.Serialization;

namespace ObmeLia.Health
{
    /// <summary>
    /// One definition (signature) set of a security agent and its version, as reported in
    /// <see cref="Agent.Definitions"/>.
    /// </summary>
    [DataContract]
    public class SecurityAgentDefinitionVersion
    {
        public SecurityAgentDefinitionVersion(string definitionName, string definitionVersion)
        {
            DefinitionName = definitionName;
            DefintitionVersion = definitionVersion;
        }

        [DataMember(Name = "name")]
        public string DefinitionName { get; private set; }

        [DataMember(Name = "version")]
        public string DefintitionVersion { get; private set; }
    }
}
