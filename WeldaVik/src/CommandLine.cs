using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// The program's command line: switches such as /CONSOLE or -CONSOLE (any case), each with an
/// optional value in the argument after it (/CONFIG file). An argument that is not a switch - a
/// path like /tmp/a.cfg included - is the value of the switch before it.
/// </summary>
internal sealed class CommandLine
{
    private static readonly Regex SwitchPattern = new Regex(@"^[/-]([A-Za-z0-9_?]+)$");

    private readonly Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public CommandLine()
        : this(GetProgramArgs())
    {
    }

    public CommandLine(string[] args)
    {
        string current = null;
        foreach (string arg in args)
        {
            Match match = SwitchPattern.Match(arg);
            if (match.Success)
            {
                current = match.Groups[1].Value;
                // /C is the short form of /CONFIG.
                if (string.Equals(current, CkPar.CONFIG_SHORT, StringComparison.OrdinalIgnoreCase))
                    current = CkPar.CONFIG;
                parameters[current] = null;
            }
            else if (current != null && parameters[current] == null)
            {
                parameters[current] = arg;
            }
        }
    }

    private static string[] GetProgramArgs()
    {
        string[] all = Environment.GetCommandLineArgs();
        string[] args = new string[Math.Max(all.Length - 1, 0)];
        Array.Copy(all, 1, args, 0, args.Length);
        return args;
    }

    public bool ParamSpecified(string name)
    {
        return parameters.ContainsKey(name);
    }

    public bool ValueSpecified(string name)
    {
        return !string.IsNullOrEmpty(this[name]);
    }

    /// <summary>
    /// The switch's value, or null when the switch or its value is missing.
    /// </summary>
    public string this[string name]
    {
        get
        {
            string value;
            return parameters.TryGetValue(name, out value) ? value : null;
        }
    }
}
