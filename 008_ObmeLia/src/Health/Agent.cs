using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ObmeLia.Health
{
    /// <summary>
    /// Model class for describing properties about an agent
    /// </summary>
    [DataContract]
    public class Agent
        : IEquatable<Agent>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="Agent"/> class.
        /// </summary>
        /// <param name="productLabel">The product label used to describe an agent.</param>
        /// <param name="version">The version of the agent.</param>
        /// <param name="isActive">Indicates if the agent has been detected as actively making check-ins.</param>
        /// <param name="instanceGuid">The guid of the agent.</param>
        /// <param name="definitions">The definitions a particular agent uses.</param>
        /// <param name="toStringOverride">Overrides the default `ToString()` with the results from this function.</param>
        public Agent(string productLabel, string version, bool isActive, string instanceGuid = default(string), IEnumerable<SecurityAgentDefinitionVersion> definitions = default(IEnumerable<SecurityAgentDefinitionVersion>), Func<string> toStringOverride = default(Func<string>))
        {
            ProductLabel = productLabel;
            Version = version;
            IsActive = isActive;
            // The guid is kept as a plain string and is not parsed or checked for format.
            InstanceGuid = instanceGuid;
            ToStringOverride = toStringOverride;
            // The sequence is stored as passed, so a lazy sequence is enumerated again on every
            // ToString call.
            Definitions = definitions;
        }

        /// <summary>
        /// Gets or sets product label
        /// </summary>
        [DataMember(Name = "product_label")]
        [JsonPropertyName("product_label")]
        [JsonPropertyOrder(0)]
        public string ProductLabel { get; private set; }

        /// <summary>
        /// Gets or sets version
        /// </summary>
        [DataMember(Name = "version")]
        [JsonPropertyName("version")]
        [JsonPropertyOrder(1)]
        public string Version { get; private set; }

        /// <summary>
        /// Gets or sets is active
        /// </summary>
        [DataMember(Name = "is_active")]
        [JsonPropertyName("is_active")]
        [JsonPropertyOrder(2)]
        public bool IsActive { get; private set; }

        /// <summary>
        /// Gets or sets instance guid
        /// </summary>
        [DataMember(Name = "instance_guid")]
        [JsonPropertyName("instance_guid")]
        [JsonPropertyOrder(3)]
        public string InstanceGuid { get; private set; }

        /// <summary>
        /// Gets or sets definitions
        /// </summary>
        [DataMember(Name = "definitions", EmitDefaultValue = false)]
        [JsonPropertyName("definitions")]
        [JsonPropertyOrder(4)]
        public IEnumerable<SecurityAgentDefinitionVersion> Definitions { get; private set; }

        /// <summary>
        /// Gets `ToString` override
        /// </summary>
        [IgnoreDataMember]
        public Func<string> ToStringOverride { get; private set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // A supplied override replaces the whole summary, so none of the fields below are
            // formatted when it is set.
            if (ToStringOverride != null)
            {
                return ToStringOverride();
            }

            IEnumerable<string> definitionStrings;

            if(Definitions != null)
            {
                // The null-conditional access lets null entries through as "DefinitionName: ,
                // DefinitionVersion: " instead of throwing. Select is lazy, so the sequence is
                // first enumerated at the join below.
                definitionStrings = Definitions.Select(x => $"DefinitionName: {x?.DefinitionName}, DefinitionVersion: {x?.DefintitionVersion}");
            } else
            {
                definitionStrings = null;
            }
            
            string definitionsJoin;

            if (definitionStrings != null)
            {
                definitionsJoin = string.Join(",", definitionStrings);
            }
            else
            {
                // A null Definitions renders as "Definitions: []", the same text an empty sequence
                // gives.
                definitionsJoin = string.Empty;
            }

            // IsActive goes through string.Format, so it prints as True or False.
            return $"{ProductLabel}, " +
                $"{string.Format("IsActive: {0}, ", IsActive)}" +
                $"Version: {Version}, " +
                $"Instance Guid: {InstanceGuid}" +
                $"Definitions: [{definitionsJoin}]";
        }

        /// <summary>
        /// Returns true if Agent instances are equal
        /// </summary>
        /// <param name="other">Instance of Agent to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(Agent other)
        {
            if (ProductLabel != other?.ProductLabel)
            {
                return false;
            }

            if (Version != other?.Version)
            {
                return false;
            }

            // A null other always returns false by here at the latest, because a bool compared
            // with a null bool? is never equal.
            if (IsActive != other?.IsActive)
            {
                return false;
            }

            if (InstanceGuid != other?.InstanceGuid)
            {
                return false;
            }

            // Equality requires both sides to have no definitions. An empty sequence is not
            // treated as equal to a null one.
            if (Definitions == null)
            {
                if (other?.Definitions != null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return other?.Definitions != null && Definitions.SequenceEqual(other.Definitions);
        }
    }
}
