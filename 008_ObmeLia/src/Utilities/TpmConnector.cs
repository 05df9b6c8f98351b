using ObmeLia.Extensions;
using Tpm2Lib;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Opens the device's TPM: Windows' TBS or the Linux resource manager node, or the in-process software TPM
    /// when one is asked for (TPM2LIB_SOFTWARE_TPM=1). The caller disposes what Connect returns.
    /// </summary>
    public class TpmConnector : ITpmConnector
    {
        public bool IsTpmAvailable()
        {
            return Tpm2Device.IsTpmPresent;
        }

        public ITpm Connect()
        {
            Tpm2Device device = SoftwareTpmDevice.Requested ? new SoftwareTpmDevice() : OperatingSystem.IsWindows() ? new TbsDevice() : new LinuxTpmDevice();
            device.Connect();
            return new TpmAdapter(device, new Tpm2(device));
        }
    }
}
