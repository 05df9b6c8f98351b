/*
 * Runs a request given either as a URI or as an already built command, and the task's result says
 * whether it was handled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObmeLia.Command;

namespace ObmeLia.Communication
{
    public interface IUriHandler
    {
        Task<bool> HandleUri(Uri uri, Dictionary<string, string> additionalParams = null);

        Task<bool> HandleCommand(ICommand command);
    }
}
