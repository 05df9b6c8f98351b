/*
 * Windows version contract giving an API form and a human-readable string.
 */
namespace ObmeLia.Health
{
    public interface IWindowsVersion
    {
        string API();

        string HumanReadable();
    }
}
