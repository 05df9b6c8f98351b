/*
 * Sets up the shared serialization base for SessionBridge messages with DataContract JSON settings
 * that write dictionaries as plain JSON objects and dates in round-trip "o" format.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ObmeLia.SessionBridge.Messages
{
    public class SessionBridgeSerializeService : ObmeLia.Utilities.Services.SerializeService
    {
        public SessionBridgeSerializeService() : base(new DataContractJsonSerializerSettings()
        {
            UseSimpleDictionaryFormat = true, // Required for consistent dictionary serialization
            DateTimeFormat = new DateTimeFormat("o") // Preserves milliseconds and time zone
        })
        {

        }
    }
}
