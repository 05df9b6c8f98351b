using System.Collections.Generic;

namespace WelsaTra.Utilities.Services;

/// <summary>
/// Named byte blobs kept in device-provided secure storage. TpmService uses it for the TPM names of
/// persisted keys.
/// </summary>
public interface IKeyStorageService
{
    /// <summary>
    /// Stores the provided key in whatever security enclave is available on this device using the provided name.
    /// </summary>
    /// <param name="name">Name to store the key under - the same name is needed to retrieve it.</param>
    /// <param name="bytes">Content to store under the provided key.</param>
    public void StoreKey(string name, byte[] bytes);

    /// <summary>
    /// Attempts to retrieve a key from whatever security enclave is available on this device using the provided name.
    /// </summary>
    /// <param name="name">Name of the key to retrieve.</param>
    /// <returns>Byte[] represenatation of the requested key.</returns>
    public byte[] RetrieveKey(string name);

    /// <summary>
    /// Removes the provided keys from whatever security enclave is available on the system.
    /// </summary>
    /// <param name="names">Names of the keys to remove.</param>
    public void DeleteKeys(IEnumerable<string> names);

    /// <summary>
    /// Attempts to retrieve a key. Returns null if no key was found matching the provided name.
    /// </summary>
    /// <param name="name">Name of the key to retrieve.</param>
    public byte[] TryRetrieveKey(string name);

    /// <summary>
    /// Returns whether or not a key is stored under the provided name in the storage enclave.
    /// </summary>
    /// <param name="name">Name of the key to check existence for.</param>
    /// <returns>True if the key is present; false otherwise.</returns>
    public bool KeyExists(string name);
}
