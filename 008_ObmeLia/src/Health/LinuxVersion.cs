/*
 * Wraps a version string that API returns unchanged and HumanReadable prefixes with a fixed name.
 */
namespace ObmeLia.Health;

public class LinuxVersion(string version) : IWindowsVersion
{
    private string _version = version;
    
    public string API() => _version;

    public string HumanReadable() => "Ubuntu " + API();
}
