using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.Communication;
using ObmeLia.DataAnnotations;

namespace ObmeLia.Command
{
    /// <summary>
    /// Asks for a health check of this device, reported to the endpoint health service. It comes
    /// from a report link (see <see cref="CommandParser"/>) or as the JSON body of a report POST,
    /// which carries the same names as the link's query. The browser and origin details are filled
    /// in by the receiving side, never by the sender.
    /// </summary>
    [DataContract]
    public class HealthReportCommand : BasePostCommand, IPostCommand
    {
        [IgnoreDataMember]
        public CommandType Type => CommandType.Report;

        [DataMember(Name = CommandParser.ServiceUriKey, IsRequired = true)]
        [Required]
        [PriveLio]
        public Uri ServiceUri { get; internal set; }

        [DataMember(Name = CommandParser.TransactionIDKey, IsRequired = true)]
        [Required]
        public Guid TransactionID { get; internal set; }

        [DataMember(Name = CommandParser.AKeyParamName)]
        [ValidStandardKey]
        public string AKey { get; internal set; }

        [DataMember(Name = CommandParser.UKeyParamName)]
        [ValidStandardKey]
        public string UKey { get; internal set; }

        [DataMember(Name = CommandParser.DesktopSessionKey)]
        public string DesktopSessionKey { get; internal set; }

        [DataMember(Name = CommandParser.SsoUserEmail)]
        public string SsoUserEmail { get; internal set; }

        [DataMember(Name = CommandParser.CustomAgentsUrl)]
        public Uri CustomAgentsUrl { get; internal set; }

        [DataMember(Name = CommandParser.CustomAgentsSha256)]
        public string CustomAgentsSha256 { get; internal set; }

        [DataMember(Name = "enable_remote_desktop_sessions")]
        public bool EnableRemoteDesktopSessions { get; internal set; }

        [IgnoreDataMember]
        public CommunicationScheme CommunicationScheme { get; internal set; }

        [IgnoreDataMember]
        public string HttpOrigin { get; internal set; }

        [IgnoreDataMember]
        public string BrowserLabel { get; internal set; }

        [IgnoreDataMember]
        public string BrowserVersion { get; internal set; }

        [IgnoreDataMember]
        public string BrowserProcessName { get; internal set; }

        [IgnoreDataMember]
        public string BrowserProcessOwner { get; internal set; }

        [IgnoreDataMember]
        public string BrowserFilename { get; internal set; }

        [IgnoreDataMember]
        public string BrowserProcessUserSid { get; internal set; }

        [IgnoreDataMember]
        public string BrowserProcessLookupTiming { get; internal set; }

        [IgnoreDataMember]
        public string BrowserProcessInfoLookupTiming { get; internal set; }

        [IgnoreDataMember]
        public string BrowserProcessUserSidLookupTiming { get; internal set; }

        public HealthReportCommand(Uri serviceUri, Guid transactionId, CommunicationScheme communicationScheme,
            string httpOrigin, string browserLabel, string browserVersion, string browserProcessName,
            string browserProcessOwner, string browserFilename, string browserProcessUserSid, string aKey,
            string uKey, string desktopSessionKey, string ssoUserEmail, string browserProcessLookupTiming,
            string browserProcessInfoLookupTiming, string browserProcessUserSidLookupTiming, Uri customAgentsUrl,
            string customAgentsSha256)
            : base(null)
        {
            ServiceUri = serviceUri;
            TransactionID = transactionId;
            CommunicationScheme = communicationScheme;
            HttpOrigin = httpOrigin;
            BrowserLabel = browserLabel;
            BrowserVersion = browserVersion;
            BrowserProcessName = browserProcessName;
            BrowserProcessOwner = browserProcessOwner;
            BrowserFilename = browserFilename;
            BrowserProcessUserSid = browserProcessUserSid;
            AKey = aKey;
            UKey = uKey;
            DesktopSessionKey = desktopSessionKey;
            SsoUserEmail = ssoUserEmail;
            BrowserProcessLookupTiming = browserProcessLookupTiming;
            BrowserProcessInfoLookupTiming = browserProcessInfoLookupTiming;
            BrowserProcessUserSidLookupTiming = browserProcessUserSidLookupTiming;
            CustomAgentsUrl = customAgentsUrl;
            CustomAgentsSha256 = customAgentsSha256;
        }

        public void Validate()
        {
        }
    }
}
