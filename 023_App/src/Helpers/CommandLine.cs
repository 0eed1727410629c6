using System;
using System.Collections.Generic;

namespace Helpers
{
    /// <summary>
    /// Dead simple helper to get command-line arguments.
    /// </summary>
    internal static class CommandLineArgs
    {
        private static Dictionary<string, string> arguments;

        /// <summary>
        /// Runs once, on first use, so later changes to the process arguments are not seen.
        /// </summary>
        static CommandLineArgs()
        {

            CommandLineArgs.arguments = new Dictionary<string, string>();
            var args = Environment.GetCommandLineArgs();
            for (var idx = 1; idx < args.Length; idx++) // skip exe name at 0
            {
                string[] argPair;
                // Splits at the first colon only: "/out:C:\x" gives key "/out" and value "C:\x".
                var sep = args[idx].IndexOf(':');
                if (sep != -1)
                {
                    argPair = new[] { args[idx].Substring(0, sep), args[idx].Substring(sep + 1) };
                }
                else
                {
                    // No colon makes a flag, stored with an empty value.
                    argPair = new[] { args[idx] };
                }

                var val = argPair.Length > 1 ? argPair[1] : string.Empty;

                // A repeated key keeps its last value. Keys are case-sensitive and include any "-"
                // or "/" prefix.
                CommandLineArgs.arguments[argPair[0]] = val;
            }
        }

        /// <summary>
        /// Gets the value of a key provided. Returns Empty if it is flag, null if not found.
        /// </summary>
        public static string GetValue(string key)
        {
            if (CommandLineArgs.arguments.TryGetValue(key, out var val))
            {
                return val;
            }

            return null;
        }

        /// <summary>
        /// Returns true if an argument was provided at all.
        /// </summary>
        public static bool HasFlag(string key)
        {
            return CommandLineArgs.arguments.ContainsKey(key);
        }
    }
}
