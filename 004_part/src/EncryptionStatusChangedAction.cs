/*
 * Redux action carrying a fetched encryption status for the reducer to store.
 */
using Redux;
using ObmeLia.Health;

public class EncryptionStatusChangedAction : IAction
{
    public EncryptionStatus Status { get; private set; }

    public EncryptionStatusChangedAction(EncryptionStatus encryptDecryptStatus)
    {
        Status = encryptDecryptStatus;
    }
}
