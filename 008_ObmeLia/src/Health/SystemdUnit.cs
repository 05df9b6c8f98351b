/*
 * One unit parsed from systemctl JSON output: its name and its active state.
 */
namespace ObmeLia.Health;

public class SystemdUnit
{
    public required string Unit { get; init; }
    
    public required string Active { get; init; }
}
