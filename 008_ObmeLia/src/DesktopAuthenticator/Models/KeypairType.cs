/*
 * Lists keypair kinds, each paired by a Description attribute with a lowercase,
 * underscore-separated string.
 */
namespace ObmeLia.DesktopAuthenticator.Models
{
    public enum KeypairType
    {
        [System.ComponentModel.Description("hardware_backed")]
        HardwareBacked,
        [System.ComponentModel.Description("software_backed")]
        SoftwareBacked,
        [System.ComponentModel.Description("hardware_backed_biometric_rsa")]
        HardwareBackedBiometricRsa,
    }
}
