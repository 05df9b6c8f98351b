namespace ObmeLia.Health.Agents.AiAgents;

/// <summary>
/// Handles detection for one specific strategy definition.
/// </summary>
public interface IAiAgentDetectionStrategy
{
    /// <summary>
    /// Returns whether the API should be treated as enabled for the caller.
    /// </summary>
    AiAgent Detect(string userSid);
}
