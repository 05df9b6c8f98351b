/*
 * Reads security agent definition versions from the Windows registry. Each configured registry
 * location is looked up in the 64-bit registry view first and then in the 32-bit view. Every
 * location that yields a value becomes one name/version pair in the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using Microsoft.Win32;

namespace ObmeLia.Health.Agents
{
    public class RegistryVersionsRetriever : VersionsRetriever, IWindowsVersionsRetriever
    {
        private static readonly ILog _logger = LogManager.GetLogger<RegistryVersionsRetriever>();

        public RegistryVersionsRetriever(IRegistryService registryService) : base(registryService)
        {
        }
       
        public override Task<IEnumerable<SecurityAgentDefinitionVersion>> GetDefinitionVersions(
            WindowsSecurityAgentVersionsRetrieverDefinition retrieverDefinition)
        {
            // A null retriever definition yields this empty list rather than null, so callers can
            // always enumerate the result.
            var result = new List<SecurityAgentDefinitionVersion>();

            if (retrieverDefinition != null)
            {
                foreach (SecurityAgentRegistryLocation registryLocation in retrieverDefinition.RegistryLocations)
                {
                    // GetRegistryLocationValue turns lookup exceptions into null, so a failed
                    // 64-bit read also falls through to the 32-bit read below.
                    var versionValue = GetRegistryLocationValue(registryLocation, RegistryView.Registry64);

                    // fallback to 32 bit registry lookup
                    if (versionValue == null)
                        versionValue = GetRegistryLocationValue(registryLocation, RegistryView.Registry32);

                    // Locations with no value in either view are skipped with only a warning, so
                    // the result can hold fewer entries than RegistryLocations.
                    if (versionValue != null)
                        result.Add(new SecurityAgentDefinitionVersion(registryLocation.LocationName, versionValue));
                    else
                        _logger.Warn("No definition version value found");
                }
            }

            // All the work happens synchronously, so the returned task is already completed.
            return Task.FromResult(result.AsEnumerable());
        }

        private string GetRegistryLocationValue(SecurityAgentRegistryLocation registryLocation,
                        RegistryView view)
        {
            try
            {
                return _registryService.RetrieveSubKeyRegistryValue(registryLocation.Root, view,
                    registryLocation.Key, registryLocation.SubKey);
            }
            catch (Exception e)
            {
                // The exception is logged and mapped to null, which the caller treats the same as
                // a value that is absent in this view.
                _logger.Error("Error retrieving agent version subkey value", e);
                return null;
            }
        }
    }
}
