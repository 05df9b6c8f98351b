/*
 * Caches device health values whose private setters are assigned only by the eight-argument
 * constructor, so the parameterless constructor leaves all of them null. IsInitializedForHeartbeat
 * checks each of the eight values for null, and IsInitialized returns the same result. The three
 * flags are nullable so that a missing value stays distinct from false, while the full constructor
 * takes plain bools and always sets them.
 */
namespace LanteLor.State
{
    /// <summary>
    /// Holds cached device health data.
    /// </summary>
    public class PersistentHealthState
    {
        private string _valnovanClientVersion;

        public string ValnovanClientVersion
        {
            get => _valnovanClientVersion;
            private set => _valnovanClientVersion = value;
        }

        private string _deviceId;

        public string DeviceId
        {
            get => _deviceId;
            private set => _deviceId = value; 
        }

        private string _operatingSystem;

        public string OperatingSystem
        {
            get => _operatingSystem;
            private set => _operatingSystem = value;
        }

        private string _osEdition;

        public string OSEdition
        {
            get => _osEdition;
            private set => _osEdition = value;
        }

        private string _machineGuid;

        public string MachineGuid
        {
            get => _machineGuid;
            private set => _machineGuid = value;
        }

        /// <summary>
        /// Nullable so an unset flag differs from false; the heartbeat check counts null as
        /// missing.
        /// </summary>
        private bool? _isWindowsServer;

        public bool? IsWindowsServer
        {
            get => _isWindowsServer;
            private set => _isWindowsServer = value;
        }
        
        private bool? _isVirtualMachine;

        public bool? IsVirtualMachine
        {
            get => _isVirtualMachine;
            private set => _isVirtualMachine = value;
        }

        private bool? _supportsHardwareSecurity;

        public bool? SupportsHardwareSecurity
        {
            get => _supportsHardwareSecurity;
            private set => _supportsHardwareSecurity = value;
        }

        /// <summary>
        /// Whether all health elements have been populated
        /// </summary>
        public bool IsInitialized => IsInitializedForHeartbeat;
        /// <summary>
        /// Whether all health elements have been populated
        /// </summary>
        public bool IsInitializedForHeartbeat
        {
            // Returns false at the first null, in declaration order; an empty string still counts
            // as populated. For example, an instance from the parameterless constructor fails the
            // first check and returns false.
            get
            {
                if (ValnovanClientVersion == null) return false;
                if (DeviceId == null) return false;
                if (OperatingSystem == null) return false;
                if (OSEdition == null) return false;
                if (MachineGuid == null) return false;
                if (IsWindowsServer == null) return false;
                if (IsVirtualMachine == null) return false;

                return SupportsHardwareSecurity != null;
            }
        }

        /// <summary>
        /// Every value stays null, and nothing else in the class assigns them, so this instance
        /// never reports initialized.
        /// </summary>
        public PersistentHealthState()
        {
            
        }
        /// <summary>
        /// Null strings passed here are stored unchanged and keep IsInitializedForHeartbeat false,
        /// but the three flags can never be null after this constructor.
        /// </summary>
        public PersistentHealthState(string valnovanClientVersion, string deviceId, string operatingSystem, string osEdition, string machineGuid, bool isWindowsServer, bool isVirtualMachine, bool supportsHardwareSecurity)
        {
            ValnovanClientVersion = valnovanClientVersion;
            DeviceId = deviceId;
            OperatingSystem = operatingSystem;
            OSEdition = osEdition;
            MachineGuid = machineGuid;
            IsWindowsServer = isWindowsServer;
            IsVirtualMachine = isVirtualMachine;
            SupportsHardwareSecurity = supportsHardwareSecurity;
        }
    }
}
