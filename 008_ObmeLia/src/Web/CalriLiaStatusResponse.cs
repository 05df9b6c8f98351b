/*
 * Describes the JSON reply so that a data contract serializer can map its snake_case keys onto the
 * two properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObmeLia.Web
{
    /// <summary>
    /// CalriLia's answer on its /status route.
    /// </summary>
    [DataContract]
    public class CalriLiaStatusResponse
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Renaming the property leaves the wire format alone, but changing Name stops the reply's
        /// scope list from being read.
        /// </summary>
        [DataMember(Name = "registered_scopes")]
        public IEnumerable<string> RegisteredScopes { get; set; }
    }
}
