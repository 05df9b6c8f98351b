namespace ObmeLia.Enums
{
    /// <summary>
    /// For description of conversion values, see https://docs.microsoft.com/en-us/windows/win32/secprov/getconversionstatus-win32-encryptablevolume
    /// </summary>
    public enum WmiEncryptionStatus
    {
        /// <summary>
        /// Numbering differs from EncryptionState from 2 onward, so map values by name, not number.
        /// </summary>
        FullyDecrypted = 0,
        FullyEncrypted = 1,
        EncryptionInProgress = 2,
        DecryptionInProgress = 3,
        EncryptionPaused = 4,
        DecryptionPaused = 5
    }
}
