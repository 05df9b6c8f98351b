using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ObmeLia.Health
{
    /// <summary>
    /// MAI (Model Aware Implementation) agent information.
    /// </summary>
    [DataContract]
    public class AiAgent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AiAgent" /> class.
        /// </summary>
        public AiAgent()
        {
            // Starting with an empty list lets callers add sessions without a null check.
            RunningSessions = new List<AiAgentRunningSession>();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AiAgent"/> class.
        /// </summary>
        /// <param name="apiLabel">API label to identify the AI Agent. </param>
        /// <param name="version">Version of the Model Aware AI Agent.</param>
        /// <param name="runningSessions">List of currently running AI agent sessions.</param>
        public AiAgent(string apiLabel, string version, List<AiAgentRunningSession> runningSessions = default(List<AiAgentRunningSession>))
        {
            ApiLabel = apiLabel;
            Version = version;
            // A null argument becomes an empty list. A non-null list is kept by reference, so
            // later changes the caller makes to it show through here.
            RunningSessions = runningSessions ?? new List<AiAgentRunningSession>();
        }

        /// <summary>
        /// API label to identify the AI Agent. This may be used by integrators such as Microsoft Edge.
        /// </summary>
        [DataMember(Name = "api_label")]
        [JsonPropertyName("api_label")]
        public string ApiLabel { get; private set; }

        /// <summary>
        /// Version of the Model Aware AI Agent.
        /// </summary>
        [DataMember(Name = "version", EmitDefaultValue = false)]
        [JsonPropertyName("version")]
        public string Version { get; private set; }

        /// <summary>
        /// List of the currently running AI agent sessions.
        /// </summary>
        [DataMember(Name = "running_sessions")]
        [JsonPropertyName("running_sessions")]
        public List<AiAgentRunningSession> RunningSessions { get; private set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Only the session count is printed, not the sessions themselves. The null-conditional
            // covers instances the data-contract serializer creates without running a constructor;
            // those print an empty count.
            return $"ApiLabel: {ApiLabel}, " +
                $"Version: {Version}, " +
                $"{string.Format("RunningSessions: {0}", RunningSessions?.Count)}";
        }
    }
}
