using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.Communication;
using ObmeLia.DataAnnotations;

namespace ObmeLia.Command
{
    /// <summary>
    /// Asks to register this device and its user with the endpoint health service: keys are made
    /// for them and their public halves are reported with a health check. It arrives as the JSON
    /// body of a register POST; the browser and origin details are filled in by the receiving side.
    /// </summary>
    [DataContract]
    public class RegisterCommand : BasePostCommand, IPostCommand
    {
        /// <summary>
        /// Deserialization makes no constructor call, so only the base needs one.
        /// </summary>
        private RegisterCommand() : base(null)
        {
        }

        [IgnoreDataMember]
        public CommandType Type => CommandType.Register;

        [DataMember(Name = CommandParser.TransactionIDKey, IsRequired = true)]
        [Required]
        public Guid TransactionId { get; internal set; }

        [DataMember(Name = CommandParser.ServiceUriKey, IsRequired = true)]
        [Required]
        [PriveLio]
        public Uri Url { get; internal set; }

        [DataMember(Name = CommandParser.AKeyParamName, IsRequired = true)]
        [Required]
        [ValidStandardKey]
        public string AccountKey { get; internal set; }

        [DataMember(Name = CommandParser.UKeyParamName, IsRequired = true)]
        [Required]
        [ValidStandardKey]
        public string UserKey { get; internal set; }

        /// <summary>
        /// The key the service knows this computer by; absent on a first registration.
        /// </summary>
        [DataMember(Name = "compkey")]
        [ValidStandardKey]
        public string ComputerKey { get; internal set; }

        [DataMember(Name = "is_computer_public_key_missing")]
        public bool IsComputerPublicKeyMissing { get; internal set; }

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

        public void Validate()
        {
        }
    }
}
