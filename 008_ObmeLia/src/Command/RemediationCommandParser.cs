/*
 * Checks that the first argument is the remediation command name and builds a RemediationCommand
 * from the arguments after it.
 */
using System;
using System.Collections.Generic;

#region 

using JetBrains.Annotations;

#endregion

namespace ObmeLia.Command
{
    public class RemediationCommandParser
    {
        [NotNull]
        public static RemediationCommand ParseArguments([ItemNotNull] IList<string> arguments)
        {
            RemediationCommand command;

            // Lists with zero or one entry are rejected, so at least one argument follows the
            // name.
            if (arguments.Count <= 1)
                throw new ArgumentException(
                    "Invalid command chain, requires at least 2 parameters \"<command>\" \"<component>\"...");

            var commandType = arguments[0];
            if (commandType != RemediationCommand.Name)
                throw new ArgumentException("Invalid command provided: " + commandType);
            // Removes the name from the caller's own list, so the caller sees it one shorter
            // afterwards.
            arguments.RemoveAt(0);
            command = new RemediationCommand(arguments);

            return command;
        }
    }
}
