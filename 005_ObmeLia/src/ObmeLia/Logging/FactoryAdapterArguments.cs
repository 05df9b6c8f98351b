/*
 * Holds two string settings, a config type and a config file path.
 */
namespace ObmeLia.Logging
{
    public class FactoryAdapterArguments
    {
        public string ConfigType { get; set; }


        public string ConfigFile { get; set; }
    }
}
