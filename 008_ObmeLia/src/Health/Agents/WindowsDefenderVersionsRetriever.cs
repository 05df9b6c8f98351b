/*
 * Retrieves the Windows Defender product version through a WMI query and inherits registry-based
 * definition version lookup from RegistryVersionsRetriever. The query reads AMProductVersion from
 * MSFT_MpComputerStatus in the Defender WMI namespace, takes the first result row, and runs inside
 * a ThresholdTimer. An empty result or any exception gives an empty string.
 */
using ObmeLia.Configuration;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObmeLia.Health.Agents
{
    public class WindowsDefenderVersionsRetriever : RegistryVersionsRetriever
    {
        private static readonly ILog _logger = LogManager.GetLogger<WindowsDefenderVersionsRetriever>();

        private readonly string _productVersionQueryScope;
        private readonly string _productVersionPropertyName;
        private readonly string _productVersionQuery;

        private readonly IWmiService _wmiService;

        public WindowsDefenderVersionsRetriever(IRegistryService registryService,
                                                IWmiService wmiService) : base(registryService)
        {
            _wmiService = wmiService;
            _productVersionQueryScope = "root/microsoft/windows/defender";
            _productVersionPropertyName = "AMProductVersion";
            // The property name is used both in the SELECT list and as the key for reading the
            // result row, so the two always match.
            _productVersionQuery = $"SELECT {_productVersionPropertyName} FROM MSFT_MpComputerStatus";
        }

        public override string GetProductVersion(WindowsSecurityAgentDefinition definition)
        {
            try
            {
                _logger.Info("Retrieving Windows Defender Product Version");

                string productVersion;
                // Only the WMI query and the reading of its result fall inside the timed using
                // block. The timer is given 100d as its threshold.
                using (var thresholdTimer = new ThresholdTimer(
                           _logger, "Get Windows Defender Product Version", new ElapsedTimeWrapper(), 100d))
                {
                    var results = _wmiService.RetrieveValuesFromWmi(
                        _productVersionQueryScope,
                        _productVersionQuery,
                        new List<string>() { _productVersionPropertyName });

                    if (results.Any())
                    {
                        // If WMI returns several instances, only the first row's value is used.
                        productVersion = results.First()[_productVersionPropertyName];
                    }
                    else
                    {
                        _logger.Warn("No results found fow Windows Defender Product Version query");
                        productVersion = string.Empty;
                    }
                }
                return productVersion;
            }
            catch (Exception e)
            {
                // The exception is reported and swallowed, and control falls through to return an
                // empty string. That is the same value as an empty query result, so callers cannot
                // tell the two cases apart.
                _logger.ErrorAndReport("Failed to retrieve Windows Defender Product Version", e);
            }

            return string.Empty;
        }
    }
}
