using System.Runtime.Serialization;

namespace ObmeLia.Web
{
    /// <summary>
    /// The body posted to CalriLia's /register and /clear routes: the DNG it should forward to the
    /// portal.
    /// </summary>
    [DataContract]
    public class CalriLiaConfig
    {
        public CalriLiaConfig(string targetDng)
        {
            TargetDng = targetDng;
        }

        [DataMember(Name = "target_dng")]
        public string TargetDng { get; set; }
    }
}
