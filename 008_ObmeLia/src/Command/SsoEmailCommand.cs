/*
 * Carries the akey of an SSO email request; validation accepts only null, empty or twenty
 * uppercase letters and digits.
 */
using System.Runtime.Serialization;
using ObmeLia.DataAnnotations;

namespace ObmeLia.Command
{
    public class SsoEmailCommand : ICommand
    {
        public CommandType Type => CommandType.SsoEmail;

        [DataMember(Name = "akey")]
        [ValidStandardKey]
        public string AKey { get; internal set; }

        public SsoEmailCommand(string akey)
        {
            AKey = akey;
        }
    }
}
