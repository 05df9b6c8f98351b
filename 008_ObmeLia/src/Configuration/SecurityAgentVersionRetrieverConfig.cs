/*
 * Carries a versions-retriever type string, as a serialized config with a required type key and as
 * a definition set once by its constructor.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace ObmeLia.Configuration
{
    [DataContract]
    public class VersionsRetrieverConfig
    {
        [Required]
        [DataMember(Name = "type")]
        public string Type { get; set; }
    }

    public class SecurityAgentVersionsRetrieverDefinition
    {
        public string Type { get; }

        public SecurityAgentVersionsRetrieverDefinition(string type)
        {
            Type = type;
        }
    }
}
