/*
 * Serializable per-user record holding one optional salt, stored under the name salt.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Health;

[DataContract]
public class UserLocalData
{
    [DataMember(Name = "salt")]
    public string? Salt { get; set; }

    public UserLocalData(string? salt = null)
    {
        Salt = salt;
    }
}
