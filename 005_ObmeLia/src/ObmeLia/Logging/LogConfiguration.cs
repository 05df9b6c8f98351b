/*
 * Top-level logging settings whose single member describes the factory adapter.
 */
namespace ObmeLia.Logging
{
    public class LogConfiguration
    {
        public FactoryAdapter FactoryAdapter { get; set; }
    }
}
