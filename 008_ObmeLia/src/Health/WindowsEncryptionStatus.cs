using System;
using ObmeLia.Enums;

namespace ObmeLia.Health
{
    /// <summary>
    /// Two statuses are equal when their encryption states match; a null other is never equal,
    /// since a non-null enum never equals a null.
    /// </summary>
    public class WindowsEncryptionStatus : EncryptionStatus, IEquatable<WindowsEncryptionStatus>
    {
        /// <summary>
        /// Enabled once the drive is fully encrypted; supported unless BitLocker is unavailable or
        /// its state could not be read.
        /// </summary>
        public WindowsEncryptionStatus(EncryptionState encryptionState)
            : base(encryptionState is EncryptionState.FullyEncrypted or EncryptionState.FullyEncryptedWipeInProgress or EncryptionState.FullyEncryptedWipeSuspended,
                   encryptionState >= EncryptionState.FullyDecrypted)
        {
            EncryptionState = encryptionState;
        }

        public EncryptionState EncryptionState { get; private set; }

        public bool Equals(WindowsEncryptionStatus? other)
        {
            return EncryptionState == other?.EncryptionState;
        }
    }
}
