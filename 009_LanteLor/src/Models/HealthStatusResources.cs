/*
 * Builds a lookup from remediation entity name to localized text for each health status.
 * LoadFromResource reads the bytes of a resource in the application assembly and deserializes them
 * into a RemediationEntityList. ConvertToStatusTextDict then parses each status name into a
 * HealthStatus and fetches its localized string through a composed resource name.
 * RetrieveStatusText reads HealthStatusTextDict, so LoadFromResource must run, or the field must
 * be assigned, before any lookup.
 */
using ObmeLia.Enums;
using ObmeLia.Logging;
using LanteLor.Resources;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LanteLor.Models
{

    public class HealthStatusResources
    {
        private static ILog _logger;

        static HealthStatusResources()
        {
            _logger = LogManager.GetLogger<HealthStatusResources>();
        }

        #region Serialization Methods

        public void LoadFromResource(Uri resource, IResourcesService resourcesService, ISerializeService serializeService)
        {
            var remediationEntityList = serializeService.ReadObjectFromBytes<RemediationEntityList>(
                        resourcesService.LoadResourceFromApplication(resource,
                                                                     Application.ResourceAssembly));
            // Replaces the whole dictionary. An exception thrown during conversion leaves the
            // previous value in place.
            HealthStatusTextDict = ConvertToStatusTextDict(remediationEntityList);
        }

        public Dictionary<string, Dictionary<HealthStatus, string>> ConvertToStatusTextDict(RemediationEntityList statusTextResources)
        {
            // A null list, a null entity collection and an empty entity collection all throw the
            // same ArgumentException.
            if (statusTextResources == null) throw new ArgumentException("Unable to load health status text");
            if (statusTextResources.RemediationEntities == null) throw new ArgumentException("Unable to load health status text");
            
            var result =  new Dictionary<string, Dictionary<HealthStatus, string>>();

            if (!statusTextResources.RemediationEntities.Any()) throw new ArgumentException("Unable to load health status text");

                foreach (var remediationEntity in statusTextResources.RemediationEntities)
                {
                    var healthStatusText = new Dictionary<HealthStatus, string>();

                    foreach (var statusText in remediationEntity.StatusTextValues)
                    {
                        HealthStatus healthStatus;
                        
                        // The name must match a HealthStatus member. One unknown name aborts the
                        // whole conversion, not just that entity.
                        if (!Enum.TryParse(statusText.HealthStatusName, out healthStatus))
                        {
                            throw new ArgumentException("Unknown status text " + statusText.HealthStatusName);
                        }

                        var resourceName = CreateStatusTextName(
                            remediationEntity.RemediationEntityName, healthStatus);

                        // A missing localization is only logged. The null or empty value is still
                        // stored, and RetrieveStatusText later turns it into an empty string.
                        var statusTextValue = LocalizationResources.ResourceManager.GetString(resourceName);

                        if (string.IsNullOrEmpty(statusTextValue))
                        {
                            _logger.Error("No localization for status text " + resourceName);
                        }

                        // Add throws if an entity repeats a status. The Add for the entity name
                        // below also throws on a duplicate entity.
                        healthStatusText.Add(healthStatus, statusTextValue);
                    }

                    result.Add(remediationEntity.RemediationEntityName, healthStatusText);
                }

            return result;
        }

        #endregion

        private string CreateStatusTextName(string remediationEntity, HealthStatus status)
        {
            // The entity name and the enum member name are joined with no separator after the
            // prefix. For example, entity "Disk" with a status named "Ok" gives
            // "HealthStatus_DiskOk".
            return "HealthStatus_" + remediationEntity + status.ToString();
        }

        public string RetrieveStatusText(string remediationEntity, HealthStatus status)
        {
            HealthStatusTextDict.TryGetValue(remediationEntity, out var entityInstructions);
            
            if (entityInstructions == null)
            {
                // An unknown entity, an unknown status and a stored null value all return an empty
                // string rather than null.
                return string.Empty;
            }

            return entityInstructions.ContainsKey(status)
                       ? entityInstructions[status] ?? string.Empty
                       : string.Empty;
        }

        public Dictionary<string, Dictionary<HealthStatus, string>> HealthStatusTextDict; 
    }
}
