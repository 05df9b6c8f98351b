/*
 * Plain settings holder pairing an adapter type name with its arguments.
 */
using System;

namespace ObmeLia.Logging
{
    public class FactoryAdapter
    {
        public string Type { get; set; }

        public FactoryAdapterArguments Arguments { get; set; }
    }
}
