/*
 * Registry location paired with an optional expected value, which defaults to null. The base
 * receives a null location name, so LocationName starts unset.
 */
namespace ObmeLia.Configuration;

public class SecurityAgentRegistryStatusIndicatorDefinition : SecurityAgentRegistryLocation
{
    private readonly string _expectedValue;

    public SecurityAgentRegistryStatusIndicatorDefinition(string key, string name, string value = null) : base(key, name, null)
    {
        _expectedValue = value;
    }

    public string ExpectedValue
    {
        get
        {
            return _expectedValue;
        }
    }
}
