namespace ObmeLia.Configuration
{
    /// <summary>
    /// Definition to define and validate a security agent definition config for a Linux client.
    /// </summary>
    public class LinuxSecurityAgentDefinition
    {
        /// <summary>
        /// API endpoint value
        /// </summary>
        /// <example>crowdstrike-falconsensor</example>
        public required string ApiLabel { get; init; }

        /// <summary>
        /// UI 'Endpoint Security Agent' option value
        /// </summary>
        /// <example>CrowdStrike Falcon</example>
        public string? PrettyName { get; init; }

        /// <summary>
        /// Name of Linux Package Manager package for agent that can have multiple services
        /// </summary>
        /// <example>falcon-sensor</example>
        public string? PackageName { get; init; }

        /// <summary>
        /// Services to validate
        /// </summary>
        // Required to be non-empty by config validation
        public required List<SecurityAgentServiceDefinition> Services { get; init; }

        /// <summary>
        /// Version information retriever definition
        /// </summary>
        public SecurityAgentVersionsRetrieverDefinition? VersionsRetriever { get; init; }
    }

        /// <summary>
        /// Linux service process definition
        /// </summary>
        public class LinuxSecurityAgentServiceProcessDefinition
        {
            /// <summary>
            /// What to expect shown as owner of the process
            /// </summary>
            /// <example>root</example>
            public string? User { get; init; }

            /// <summary>
            /// Name of the process
            /// </summary>
            /// <example>falcon-sensor</example>
            public required string Name { get; init; }
        }
}
