/*
 * Serializable system-wide record of persistent TPM handles, keyed by string with uint values,
 * under persistent_tpm_handles; an empty dictionary replaces a null argument.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Health;

[DataContract]
public class SystemLocalData
{
    [DataMember(Name = "persistent_tpm_handles")]
    public IDictionary<string, uint> PersistentTpmHandles { get; set; }

    public SystemLocalData(IDictionary<string, uint>? persistentTpmHandles = null)
    {
        PersistentTpmHandles = persistentTpmHandles ?? new Dictionary<string, uint>();
    }
}
