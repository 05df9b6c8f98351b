using ObmeLia.Extensions;
using ObmeLia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ObmeLia.Utilities.Services
{
    public class LuksEncryptionService : IEncryptionService
    {
        private static readonly ILog logger = ObmeLia.Logging.LogManager.GetLogger<LuksEncryptionService>();
        private readonly IProcessService processService;
        private readonly IFilesystemService filesystemService;

        public LuksEncryptionService(IProcessService processService, IFilesystemService filesystemService = null)
        {
            this.processService = processService;
            this.filesystemService = filesystemService ?? new FilesystemService();
        }

        public bool IsEnabled()
        {
            try
            {
                logger.Debug("Starting LUKS encryption check...");
                // cryptsetup is not installed, assume device encryption is not enabled.
                if (processService.RunCommandGetExitCode("which", "cryptsetup") != 0)
                {
                    logger.Debug("cryptsetup not found, assuming disk is not encrypted");
                    return false;
                }
                logger.Debug("Searching for mount points");
                // we are going to search for /dev/mapper/* and match the "source" of / and home
                // with the devices by using findmnt. The difference is encryption, if there is no
                // luks header in the "source", cryptsetup status will fail, otherwise it will say
                // that is an encrypted device.
                // https://gitlab.com/cryptsetup/cryptsetup/-/wikis/FrequentlyAskedQuestions#8-luks-specific-questions
                string rootFsSource = processService.RunCommandGetOutput("findmnt", "-vruno source --target /", true);
                // When /home is not a separate mount, findmnt reports the root source, so this
                // check falls back to the root device.
                string homeFsSource = processService.RunCommandGetOutput("findmnt", "-vruno source --target /home", true);

                var encryptedMapperDevices = new List<string>();

                // Every mapper entry is probed with cryptsetup status, and this can include the
                // control node.
                foreach (var entry in filesystemService.EnumerateFilesExtended("/dev/mapper"))
                {
                    if (processService.RunCommandGetExitCode("cryptsetup", $"status {entry.FullName}") == 0)
                    {
                        logger.Debug($"Found encrypted device: {entry.FullName}");
                        // if cryptsetup status succeeds for the mapper, it means it's an encrypted device.
                        encryptedMapperDevices.Add(entry.FullName);
                    }
                    else if (entry.Name != "control")
                    {
                        logger.Debug($"{entry.FullName} is not encrypted");
                    }
                }

                // Both / and /home must sit on encrypted mapper devices; an unencrypted source for
                // either one gives false.
                if (encryptedMapperDevices.Contains(rootFsSource) && encryptedMapperDevices.Contains(homeFsSource))
                {
                    logger.Debug("/ and /home mount points found in encrypted devices, assuming encrypted");
                    return true;
                }
                logger.Debug("Encryption is not enabled");
                return false;
            }
            catch (Exception ex)
            {
                logger.Error("Got error while detecting encryption: " + ex.Message);
                // Any failure is reported as not encrypted, so errors never cause the disk to be
                // counted as encrypted.
                return false;
            }
        }
    }
}
