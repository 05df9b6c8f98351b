/*
 * Builds the detection strategy for one AI agent from its configured strategy type, passing along
 * the caller's process-list provider and the services that strategy needs. The services and clock
 * are captured once at construction and shared by every strategy this factory creates. An
 * unrecognised type is logged and yields null, so callers must handle a null result.
 */
using System;
using System.Collections.Generic;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Agents.AiAgents
{
    public class AiAgentDetectionStrategyFactory : IAiAgentDetectionStrategyFactory
    {
        private readonly IPackageService _packageService;
        private readonly IProcessService _processService;
        private readonly IFileService _fileService;
        private readonly IFilesystemService _filesystemService;
        private readonly IUserService _userService;
        private readonly Func<DateTime> _getNow;

        private static readonly ILog _logger = LogManager.GetLogger<AiAgentDetectionStrategyFactory>();

        public AiAgentDetectionStrategyFactory(IPackageService packageService,
            IProcessService processService,
            IFileService fileService,
            IFilesystemService filesystemService,
            IUserService userService,
            Func<DateTime> getNow = null)
        {
            _packageService = packageService;
            _processService = processService;
            _fileService = fileService;
            _filesystemService = filesystemService;
            _userService = userService;
            // Without a supplied clock, local time is read on each call; passing a fixed function
            // makes session durations reproducible in tests.
            _getNow = getNow ?? (() => DateTime.Now);
        }

        public IAiAgentDetectionStrategy Create(AiAgentStrategyDefinition strategy,
            string apiLabel,
            Func<IReadOnlyList<IProcess>> runningProcesses)
        {
            switch (strategy.Type)
            {
                // Msix strategies receive the package service but not the file, filesystem or user
                // services; Manual strategies receive those three instead.
                case AiAgentStrategyType.Msix:
                {
                    return new MsixDetectionStrategy(strategy, apiLabel, _packageService, runningProcesses, _processService, _getNow);
                }
                case AiAgentStrategyType.Manual:
                {
                    return new ManualDetectionStrategy(strategy, apiLabel, runningProcesses, _processService, _fileService, _filesystemService, _userService, _getNow);
                }
                default:
                {
                    _logger.Error($"AI agent config strategy '{strategy.Type}' didn't match an available strategy");
                    break;
                }
            }

            // Reached only from the default branch, since the matching cases return directly.
            return null;
        }
    }
}
