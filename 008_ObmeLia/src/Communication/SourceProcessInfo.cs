/*
 * Identifies the local process at the other end of an HTTP connection and records its name,
 * version, file path, owner, user SID and how long each lookup took. All the work happens in the
 * constructor. It chooses a lookup by port, using the connection pair or, when destPort is 0, the
 * listening port, and throws if no process is found. It then fills the properties in three timed
 * phases. Params turns the result into the string dictionary the request handlers read, and
 * Dispose releases the found process.
 */
using ObmeLia.Browser;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;

namespace ObmeLia.Communication
{
    public class SourceProcessInfo : IDisposable
    {
        public string CallingProcessName
        {
            get; private set;
        }
        public string CallingProcessVersion
        {
            get; private set;
        }
        public string CallingProcessFileName
        {
            get; private set;
        }
        public IProcess CallingProcess
        {
            get; private set;
        }
        public string CallingProcessUserSid
        {
            get; private set;
        }
        public string CallingProcessOwner
        {
            get; private set;
        }

        public BrowserLabel CallingProcessBrowserLabel
        {
            get; private set;
        }
        public double CallingProcessLookupTiming { get; private set; }

        public double CallingProcessUserSidLookupTiming { get; private set; }

        public double CallingProcessInfoLookupTiming { get; private set; }

        public SourceProcessInfo(IConnectionService connectionService, IProcessInfoService processInfoService,
            IProcessService processService, int sourcePort = 0, int destPort = 0)
        {
            // A non-positive sourcePort or a negative destPort returns early with every property
            // left at its default. With the default arguments (0, 0), Params therefore yields an
            // empty dictionary.
            if (sourcePort <= 0 || destPort < 0)
            {
                return;
            }

            Func<IProcess> GetProcess;
            // destPort 0 means the caller is identified by the port it listens on. For example,
            // sourcePort 5000 with destPort 0 seeks the process listening on 5000. A positive
            // destPort matches the open connection between the two ports instead.
            if (destPort == 0)
            {
                GetProcess = () =>
                {
                    return connectionService.GetProcessFromListeningPort(sourcePort);
                };
            }
            else
            {
                GetProcess = () =>
                {
                    return connectionService.GetProcessWithOpenConnection(sourcePort, destPort);
                };
            }

            // One ElapsedTimeWrapper is shared by all three timers, and Millis is copied right
            // after each using block. Each timing property therefore holds what the wrapper
            // reported at the end of that phase.
            ElapsedTimeWrapper processTiming = new ElapsedTimeWrapper();
            using (new ThresholdTimer(logger, "source process lookup", processTiming, 2000))
            {
                CallingProcess = GetProcess();
                if (CallingProcess == null)
                {
                    // A missing process aborts construction with an exception. The handlers catch
                    // it, log it and continue without caller details.
                    throw new Exception("Unable to find matching process");
                }
            }
            CallingProcessLookupTiming = processTiming.Millis;
            // The SID phase reuses the label of the first phase, so threshold log lines from these
            // two phases cannot be told apart by label.
            using (new ThresholdTimer(logger, "source process lookup", processTiming, 2000))
            {
                CallingProcessUserSid = processInfoService.GetUserSidFromProcess(CallingProcess);
            }
            CallingProcessUserSidLookupTiming = processTiming.Millis;
            using (new ThresholdTimer(logger, "calling process info lookup", processTiming, 2000))
            {

                CallingProcessOwner = CallingProcess.ProcessOwner;
                CallingProcessFileName = processService.GetFilePathFromProcess(CallingProcess);
                CallingProcessName = processInfoService.GetNameFromProcess(CallingProcess);
                CallingProcessVersion = processInfoService.GetVersionFromProcess(CallingProcess);
                // The label is derived from the process name here and derived again inside Params.
                CallingProcessBrowserLabel = BrowserLabel.FromProcessName(CallingProcessName);
            }
            CallingProcessInfoLookupTiming = processTiming.Millis;

            logger.Debug("Connected process information: " + CallingProcessName + ": " + CallingProcessVersion);
        }

        public Dictionary<string, string> Params
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();

                // Nothing is added, not even the timings, unless a name was found. A process with
                // an empty name therefore gives an empty dictionary.
                if (!string.IsNullOrEmpty(CallingProcessName))
                {
                    BrowserLabel callingBrowserInfo = BrowserLabel.FromProcessName(CallingProcessName);
                    result.Add("browser_label", callingBrowserInfo.Value);
                    // One specific process name is kept out of browser_process_name while its
                    // browser label is still reported.
                    if (CallingProcessName != "Microsoft.AAD.BrokerPlugin")
                    {
                        result.Add("browser_process_name", CallingProcessName);
                    }
                    if (!string.IsNullOrEmpty(CallingProcessVersion))
                    {
                        result.Add("browser_version", CallingProcessVersion);
                    }
                    if (!string.IsNullOrEmpty(CallingProcessFileName))
                    {
                        result.Add("process_file_name", CallingProcessFileName);
                    }

                    // The owner is read again from CallingProcess rather than from the
                    // CallingProcessOwner copy made in the constructor.
                    if (!string.IsNullOrEmpty(CallingProcess?.ProcessOwner))
                    {
                        result.Add("browser_process_owner", CallingProcess.ProcessOwner);
                    }

                    if (!string.IsNullOrEmpty(CallingProcessUserSid))
                    {
                        result.Add("browser_process_user_sid", CallingProcessUserSid);
                    }

                    // double.ToString() uses the current culture, so a timing of 12.5 can appear
                    // as "12,5" on some systems.
                    result.Add("browser_process_timing", CallingProcessLookupTiming.ToString());
                    result.Add("browser_process_info_timing", CallingProcessInfoLookupTiming.ToString());
                    result.Add("browser_process_user_sid_timing", CallingProcessUserSidLookupTiming.ToString());
                }

                return result;
            }
        }
        private static ILog logger = LogManager.GetLogger<SourceProcessInfo>();

        /// <summary>
        /// The null-conditional call lets an instance that returned early, with no process found,
        /// be disposed without error.
        /// </summary>
        public void Dispose()
        {
            CallingProcess?.Dispose();
        }
    }
}
