/*
 * Combines drive encryption states with failure codes. Negative values say why the state could not
 * be read, while zero and above mirror the volume conversion status values, so testing for a value
 * below zero separates read failures from real states.
 */
namespace ObmeLia.Enums
{
    /// <summary>
    /// For description of conversion values, see https://docs.microsoft.com/en-us/windows/win32/secprov/getconversionstatus-win32-encryptablevolume
    /// </summary>
    public enum EncryptionState
    {
        BitLockerProtectionUnavailable = -4,
        FailedLoadingBitLockerProperty = -3,
        FailedRetrievingBitLockerProperty = -2,
        FailedLoadingDrive = -1,

        FullyDecrypted = 0,
        FullyEncrypted = 1,
        DecryptionSuspended = 2,
        EncryptionInProgress = 3,
        DecryptionInProgress = 4,
        EncryptionSuspended = 5,
        FullyEncryptedWipeInProgress = 6,
        FullyEncryptedWipeSuspended = 7,
    }
}
