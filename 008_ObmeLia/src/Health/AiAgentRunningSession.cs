using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ObmeLia.Health
{
    /// <summary>
    /// MAI (model aware implementation) agent session.
    /// </summary>
    [DataContract]
    public class AiAgentRunningSession
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AiAgentRunningSession" /> class.
        /// </summary>
        public AiAgentRunningSession()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AiAgentRunningSession" /> class.
        /// </summary>
        /// <param name="version">Version of the indivudal MAI Client SDK.</param>
        /// <param name="wallTimeSeconds">Time the model aware AI session has been running in seconds.</param>
        public AiAgentRunningSession(string version, int? wallTimeSeconds = default(int?))
        {
            // A null version is left out of data-contract output because EmitDefaultValue is
            // false.
            Version = version;
            // Null means the running time is unknown and is omitted from data-contract output.
            // Because the default of int? is null, a value of 0 is still written.
            WallTimeSeconds = wallTimeSeconds;
        }

        /// <summary>
        /// The version of the individual MAI agent running this session.
        /// </summary>
        [DataMember(Name = "version", EmitDefaultValue = false)]
        [JsonPropertyName("version")]
        public string Version { get; private set; }

        /// <summary>
        /// The number of seconds the agent has been running.
        /// </summary>
        [DataMember(Name = "wall_time_seconds", EmitDefaultValue = false)]
        [JsonPropertyName("wall_time_seconds")]
        public int? WallTimeSeconds { get; private set; }
    }
}
