/*
 * Store state holding one EncryptionStatusState, whose status is set only at construction.
 */
using ObmeLia.Health;

public class AppState
{
    public EncryptionStatusState State { get; set; }

    public AppState()
    {
        State = new EncryptionStatusState();
    }
}

public class EncryptionStatusState
{
    public EncryptionStatus Status { get; private set; }

    /// <summary>
    /// Leaves Status null, which the service treats as not yet fetched.
    /// </summary>
    public EncryptionStatusState()
    {
    }

    public EncryptionStatusState(EncryptionStatus encryptionStatus)
    {
        Status = encryptionStatus;
    }

}
