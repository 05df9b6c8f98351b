using System.Runtime.Serialization;

namespace ObmeLia.Health
{
    /// <summary>
    /// The CalriLia part of a health report: whether an instance was found, its version and port.
    /// Platforms without CalriLia report an empty one.
    /// </summary>
    [DataContract]
    public class CalriLiaHealthReport
    {
        public CalriLiaHealthReport()
        {
        }

        /// <summary>
        /// Null when no CalriLia instance was found.
        /// </summary>
        public CalriLiaHealthReport(Web.CalriLiaStatus status)
        {
            IsInstalled = status != null;
            Version = status?.Status?.Version;
            Port = status?.Port;
        }

        [DataMember(Name = "is_installed")]
        public bool IsInstalled { get; private set; }

        [DataMember(Name = "version", EmitDefaultValue = false)]
        public string Version { get; private set; }

        [DataMember(Name = "port", EmitDefaultValue = false)]
        public int? Port { get; private set; }
    }
}
