/*
 * Lists the kinds of command passed through the app. Report through BluetoothAdvertisement take
 * the implicit values 0 to 7.
 */
namespace ObmeLia.Command
{
    public enum CommandType
    {
        Report,
        Status,
        CloseApp,
        NotifyUpdate,
        Feature,
        CalriLia,
        Register,
        BluetoothAdvertisement,
        /// <summary>
        /// Explicit numbering starts here at 8 and carries on from the implicit run, so the members
        /// hold the distinct values 0 to 23 with no gaps.
        /// </summary>
        EnrollAuthenticator = 8,
        EnrollAuthenticatorResponse = 9,
        CompleteEnrollAuthenticator = 10,
        CancelEnrollAuthenticator = 11,
        PerformMfa = 12,
        MfaCompleted = 13,
        HandleError = 14,
        SsoEmail = 15,
        OpenSystemBrowser = 16,
        AuthenticatorTimeout = 17,
        ProcessAuthenticatorTimeout = 18,
        ConfirmWindowsHello = 19,
        EnrollAuthenticatorBiometrics = 20,
        EnrollAuthenticatorKeypair = 21,
        EnableWindowsHello = 22,
        SseRegister = 23,
    }
}
