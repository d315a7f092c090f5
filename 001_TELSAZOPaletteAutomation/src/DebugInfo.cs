/*
 * Collects user, machine, operating system, processor, directory and interactivity details of the
 * running process as name/value pairs.
 */
using System;
using System.Collections.Generic;

namespace TELSAZO.Palette.Automation
{
    static class DebugInfo
    {
        /// <summary>
        /// Each read builds a fresh dictionary, so the values reflect the environment at that
        /// moment.
        /// </summary>
        internal static IDictionary<string, object> EnvironmentInfo
            => new Dictionary<string, object>
            {
                { "UserName", Environment.UserName },
                { "MachineName", Environment.MachineName },
                { "OSVersion", Environment.OSVersion },
                { "ProcessorCount", Environment.ProcessorCount },
                { "CurrentDirectory", Environment.CurrentDirectory },
                { "UserInteractive", Environment.UserInteractive },
            };
    }
}
