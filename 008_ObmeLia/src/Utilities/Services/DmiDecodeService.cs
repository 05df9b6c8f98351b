using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    /**
    This Service was created to convert a output collected from Ubuntu's dmidecode utility
    The DMIDecode utility decodes SMBIOS/DMI table contents of the device's motherboard, decoded using the corresponding table decoder.
    **/

    public class DmiDecodeService : IDmiDecodeService
    {
        private static readonly ILog logger = LogManager.GetLogger<DmiDecodeService>();
        private readonly IProcessService ProcessService;

        public DmiDecodeService(IProcessService processService)
        {
            ProcessService = processService;
            // The UUID is read once at construction and cached, so creating this service runs
            // dmidecode right away.
            SystemUuid = GetSystemUuidValue();
        }

        public string SystemUuid { get; private set; }

        public string GetSystemUuidValue()
        {
            // The command output is returned as it is, and whatever RunCommandGetOutput gives back
            // on failure reaches SystemUuid; without dmidecode at all it is empty.
            try
            {
                return this.ProcessService.RunCommandGetOutput("dmidecode", "-s system-uuid", false);
            }
            catch (Exception ex)
            {
                logger.Error("Unable to run dmidecode", ex);
                return "";
            }
        }
    }
}
