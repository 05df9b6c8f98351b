using System.Runtime.Serialization;

namespace AutoUpdateService.Appcast
{
    /// <summary>
    /// The appcast file: one application entry.
    /// </summary>
    [DataContract]
    public class AppcastDataModel
    {
        [DataMember(Name = "application", IsRequired = true)]
        public ApplicationDataModel Application { get; internal set; }
    }

    [DataContract]
    public class ApplicationDataModel : IApplicationDataModel
    {
        [DataMember(Name = "version", IsRequired = true)]
        public string Version { get; internal set; }

        [DataMember(Name = "minimumSystemVersion", IsRequired = true)]
        public string MinimumSystemVersion { get; internal set; }

        [DataMember(Name = "url", IsRequired = true)]
        public string Url { get; internal set; }

        [DataMember(Name = "windowsDsaSignature", IsRequired = true)]
        public string WindowsDsaSignature { get; internal set; }

        public override string ToString()
        {
            return $"version {Version}, minimum system version {MinimumSystemVersion}, url {Url}";
        }
    }
}
