/*
 * Asks a native library for the encryption state of drive C: and wraps the returned code in a
 * WindowsEncryptionStatus. Any exception from the call, such as the library failing to load, is
 * logged and turned into FailedLoadingDrive instead of propagating.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    [ExcludeFromCodeCoverage]
    public class WindowsPropertyEncryptionDetectionService : IWindowsPropertyEncryptionDetectionService
    {
        private static readonly ILog _logger = LogManager.GetLogger<WindowsPropertyEncryptionDetectionService>();

        [DllImport("ValnovanNativeLibrary.dll")]
        public static extern int GetDriveEncryptionStatus([MarshalAs(UnmanagedType.LPWStr)] string lpcwstring);

        public Health.WindowsEncryptionStatus GetEncryptionStatusFromProperty()
        {
            Enums.EncryptionState encryptionState;

            try
            {
                // The native int is cast straight to EncryptionState, so a code with no matching
                // member is kept as an unnamed enum value.
                encryptionState = (Enums.EncryptionState)GetDriveEncryptionStatus("C:");
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to perform encryption check", ex);
                encryptionState = Enums.EncryptionState.FailedLoadingDrive;
            }

            _logger.Debug($"Drive EncryptionState: {encryptionState}");

            return new Health.WindowsEncryptionStatus(encryptionState);
        }
    }
}
