using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace ObmeLia.Health.Agents
{
    /// <summary>
    /// Reads the manifest versions the Qualys Cloud Agent has applied from its local manifest
    /// database. No database (agent not installed) or an unreadable one gives no versions.
    /// </summary>
    public class QualysManifestVersionsService(ISqliteDbService sqliteDb) : IQualysManifestVersionsService
    {
        private static readonly ILog _logger = LogManager.GetLogger<QualysManifestVersionsService>();

        /// <summary>
        /// Resolved once per process, so an agent installed elsewhere reports no versions.
        /// </summary>
        private static readonly string ManifestDbPath = OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Qualys", "QualysAgent", "Manifest.db")
            : "/usr/local/qualys/cloud-agent/manifest/manifest.db";

        private const string ManifestVersionsQuery = "SELECT ManifestType, ManifestVersion FROM Manifests";

        public async Task<IEnumerable<SecurityAgentDefinitionVersion>> GetDefinitionVersions()
        {
            // Checked first, so a machine without the agent returns empty without logging an
            // error.
            if (!File.Exists(ManifestDbPath))
            {
                return [];
            }

            try
            {
                using var connection = sqliteDb.GetConnection(ManifestDbPath);
                var rows = await connection.ExecuteQuery(ManifestVersionsQuery);
                // Column 0 is the type and column 1 the version, in SELECT order, and a NULL gives
                // null. ToList reads all rows before the connection is disposed.
                return rows.Select(row => new SecurityAgentDefinitionVersion(row[0]?.ToString(), row[1]?.ToString())).ToList();
            }
            catch (Exception ex)
            {
                // Any read failure is logged and treated as no versions, so the health check
                // carries on.
                _logger.Error("Failed to read the Qualys manifest versions", ex);
                return [];
            }
        }
    }
}
