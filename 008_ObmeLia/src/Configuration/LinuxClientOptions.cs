/*
 * Record holding the optional Linux setting MaxPersistedTpmKeys, stored as text.
 */
namespace ObmeLia.Configuration
{
    public record LinuxClientOptions
    {
        public string? MaxPersistedTpmKeys { get; set; }
    }
}
