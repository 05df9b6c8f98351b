/*
 * Redux reducers that build a new AppState for every action, replacing the encryption status on an
 * EncryptionStatusChangedAction and otherwise carrying it over.
 */
using Redux;

using ObmeLia.Logging;

public static class AppReducer
{
    private static ILog Log = LogManager.GetLogger(nameof(AppReducer));

    public static AppState ReduceAppState(AppState state, IAction action)
    {
        Log.Debug("Action recieved" + action.GetType().Name + "Ending");

        return new AppState()
        {
            State = ReduceEncryptionStatus(state.State, action)
        };
    }

    public static EncryptionStatusState ReduceEncryptionStatus(EncryptionStatusState state, IAction action)
    {
        // Any other action returns the same instance, so unrelated actions keep the current
        // status.
        if (action is EncryptionStatusChangedAction encryptionAction)
        {
            return new EncryptionStatusState(encryptionAction.Status);
        }

        return state;
    }
}
