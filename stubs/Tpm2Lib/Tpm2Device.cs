// Stand-in for the Tpm2Lib (Microsoft.TSS) TPM library, used because the package is not served and
// the TPM is a device. The devices carry no I/O: every Tpm2 runs its commands in software (see
// Tpm2.cs). How a connector is expected to use them:
//   - Tpm2Device.IsTpmPresent: true when TPM2LIB_SOFTWARE_TPM=1 is set (SoftwareTpmDevice.Requested),
//     a Linux TPM node exists (LinuxTpmDevice.DeviceNodeExists: /dev/tpmrm0 or /dev/tpm0) or on
//     Windows (TbsDevice.Present: the Windows TPM Base Services).
//   - open with `var d = SoftwareTpmDevice.Requested ? new SoftwareTpmDevice() : OperatingSystem.IsWindows()
//     ? new TbsDevice() : new LinuxTpmDevice();` then `d.Connect(); var tpm = new Tpm2(d);`. Tests set
//     TPM2LIB_SOFTWARE_TPM=1 to run without a device.
namespace Tpm2Lib;

public abstract class Tpm2Device : IDisposable
{
    public static bool IsTpmPresent => SoftwareTpmDevice.Requested || LinuxTpmDevice.DeviceNodeExists || TbsDevice.Present;

    public bool Connected { get; private set; }
    public virtual void Connect() => Connected = true;
    public virtual void Dispose() => Connected = false;
}

/// <summary>The Linux TPM resource manager node; the stand-in only records the path.</summary>
public class LinuxTpmDevice : Tpm2Device
{
    public static bool DeviceNodeExists => File.Exists("/dev/tpmrm0") || File.Exists("/dev/tpm0");

    public string Path { get; }
    public LinuxTpmDevice(string path = "/dev/tpmrm0") => Path = path;
}

/// <summary>The Windows TPM through TPM Base Services (TBS), present on Windows; the stand-in opens nothing.</summary>
public class TbsDevice : Tpm2Device
{
    public static bool Present => OperatingSystem.IsWindows();
}

/// <summary>An in-process software TPM, chosen when TPM2LIB_SOFTWARE_TPM=1.</summary>
public class SoftwareTpmDevice : Tpm2Device
{
    public static bool Requested => Environment.GetEnvironmentVariable("TPM2LIB_SOFTWARE_TPM") == "1";
}
