/*
 * Serializable answer reporting whether an OS user matched and whether OS user verification
 * failed, written under snake_case member names.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Utilities.Models;

[DataContract]
public class AliveResponse
{
    [DataMember(Name = "has_os_user_match")]
    public bool HasOsUserMatch { get; set; }

    [DataMember(Name = "os_user_verification_failed")]
    public bool OsUserVerificationFailed { get; set; }

    /// <summary>
    /// The failure flag defaults to false, so callers can pass only the match result.
    /// </summary>
    public AliveResponse(bool hasOsUserMatch, bool osUserVerificationFailed = false)
    {
        HasOsUserMatch = hasOsUserMatch;
        OsUserVerificationFailed = osUserVerificationFailed;
    }
}
