namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// A service to work with application cached data.
    /// </summary>
    public interface ILocalDataService
    {
        /// <summary>
        /// Retrieves salt for the given OS user, or null if not found.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        string GetSalt(string userName);

        /// <summary>
        /// Saves the salt for an OS user, making it available for later retrieval.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="salt"></param>
        void SaveSalt(string userName, string salt);

        /// <summary>
        /// Retrieves the saved <see cref="Tpm2Lib.TpmHandle"/> attached to a human friendly key name, if found.
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns>Returns the saved <see cref="Tpm2Lib.TpmHandle"/> as an <see cref="uint"/> handle attached to the <paramref name="keyName"/>, or <c>null</c></returns>
        uint? GetPersistentTpmHandle(string keyName);

        /// <summary>
        /// Saves the TPM persisted handle and attaches it to a human friendly key name. This name
        /// can later be used to retrieve the handle and perform operations on that key.
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="handle"></param>
        void SavePersistentTpmHandle(string keyName, uint handle);


        /// <summary>
        /// Removes a persisted TPM handle element pair from storage.
        /// </summary>
        /// <param name="keyName"></param>
        void RemovePersistentHandle(string keyName);

        /// <summary>
        /// Returns every stored key name, usable with GetPersistentTpmHandle and
        /// RemovePersistentHandle. This allows persisted handles to be enumerated and pruned
        /// against IConfigurationService.GetMaxPersistedTpmKeys.
        /// </summary>
        string[] GetPersistedTpmHandleNames();
    }
}
