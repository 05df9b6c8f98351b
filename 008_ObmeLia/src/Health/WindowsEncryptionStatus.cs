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
        public EncryptionState EncryptionState { get; private set; }

        public bool Equals(WindowsEncryptionStatus? other)
        {
            return EncryptionState == other?.EncryptionState;
        }
    }
}
