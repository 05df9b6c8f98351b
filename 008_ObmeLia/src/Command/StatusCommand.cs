/*
 * Carries the status URI that CommandParser builds from eh_status_url, failing when that parameter
 * is missing.
 */
using System;

namespace ObmeLia.Command
{
    public class StatusCommand : ICommand
    {
        public CommandType Type => CommandType.Status;
        public Uri StatusUri { get; internal set; }

        public StatusCommand(Uri statusUri)
        {
            StatusUri = statusUri;
        }
    }

}
