using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelnoTec.Common
{
    /// <summary>
    /// The options of the program's command line (without the program itself). An option is
    /// compared whole with an argument, ignoring case ("/url", "appconnect"); its value follows as
    /// "/opt:value" in the same argument or as the next argument. A wrapped option stands with its
    /// value inside another argument, as a URL protocol hands it over whole ("app:/opt:value").
    /// </summary>
    public static class CommandLineHelper
    {
        private static string[] Args
        {
            get { return Environment.GetCommandLineArgs().Skip(1).ToArray(); }
        }

        public static bool IsDefined(string option)
        {
            return Args.Any(a => a.Equals(option, StringComparison.OrdinalIgnoreCase) || a.StartsWith(option + ":", StringComparison.OrdinalIgnoreCase));
        }

        public static bool AnyDefined(params string[] options)
        {
            return options.Any(IsDefined);
        }

        public static bool NotDefined(params string[] options)
        {
            return !AnyDefined(options);
        }

        public static bool HasValue(string option)
        {
            return GetValue(option) != null;
        }

        /// <summary>
        /// The option's value, or null.
        /// </summary>
        public static string GetValue(string option)
        {
            string[] args = Args;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith(option + ":", StringComparison.OrdinalIgnoreCase))
                    return args[i].Substring(option.Length + 1);
                if (args[i].Equals(option, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    return args[i + 1];
            }
            return null;
        }

        public static bool HasWrappedValue(string option)
        {
            return GetWrappedValue(option) != null;
        }

        /// <summary>
        /// The value of the option wrapped inside another argument, or null.
        /// </summary>
        public static string GetWrappedValue(string option)
        {
            foreach (string arg in Args)
            {
                int pos = arg.IndexOf(option + ":", StringComparison.OrdinalIgnoreCase);
                if (pos > 0)
                    return arg.Substring(pos + option.Length + 1);
            }
            return null;
        }

        public static void WriteRawArgsToLog()
        {
            Logging.WriteInfo("Command line: {0}", string.Join(" ", Args));
        }

        public static void WriteDefinedArgsToLogDebug()
        {
            foreach (string arg in Args.Where(a => a.StartsWith("/") || a.StartsWith("-")))
                Logging.WriteDebug("Option: {0}", arg);
        }

        public static void WriteFoundWrappedArgsToLogDebug()
        {
            foreach (string arg in Args.Where(a => Regex.IsMatch(a, @"^[^/-][^:]*:/\w+:")))
                Logging.WriteDebug("Wrapped option: {0}", arg);
        }
    }
}
