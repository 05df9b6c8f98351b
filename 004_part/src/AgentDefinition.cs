/// <summary>
/// Names of the versions retrievers: the "versions_retriever" type of an agent in the
/// agents.json resources selects its retriever by these keys.
/// </summary>
public static class AgentDefinition
{
    public const string WindowsDefenderVersions = "WindowsDefenderVersionsRetriever";
    public const string RegistryVersions = "RegistryVersionsRetriever";
    public const string QualysCloudAgentVersions = "QualysVersionsRetriever";
}
