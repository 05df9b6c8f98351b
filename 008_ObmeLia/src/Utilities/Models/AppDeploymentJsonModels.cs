using System.Runtime.Serialization;
namespace ObmeLia.Utilities.Models
{
    /// <summary>
    /// Represents the structure of the Appcast.json file (DataContract version).
    /// </summary>
    [DataContract]
    public class AppcastModel
    {
        // IsRequired = true means this element MUST exist in the JSON
        [DataMember(Name = "application", IsRequired = true)]
        public AppCastApplicationModel Application { get; internal set; }
    }

    /// <summary>
    /// Represents the nested application object (DataContract version).
    /// </summary>
    [DataContract]
    public class AppCastApplicationModel
    {
        /// <summary>
        /// DataContractJsonSerializer throws a SerializationException when "version" is absent, so
        /// a parsed manifest always carries this key. The value may still be null or empty, so
        /// callers should check it before comparing versions.
        /// </summary>
        [DataMember(Name = "version", IsRequired = true)]
        public string Version { get; internal set; }    
       
    }
}
