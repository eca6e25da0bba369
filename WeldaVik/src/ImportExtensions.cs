using MelnoTec.Common.Expression;
using System.IO;

internal static class ImportExtensions
{
    /// <summary>
    /// Adds the variable or replaces its value.
    /// </summary>
    public static void SetVariable(this EvaluationVars vars, string name, object value)
    {
        // Existing names are overwritten rather than causing an Add exception.
        if (!vars.ContainsKey(name))
        {
            vars.Add(name, value);
            return;
        }
        vars[name] = value;
    }

    /// <summary>
    /// Removes trailing directory separators.
    /// </summary>
    public static string TrimTrailingSeparators(this string value)
    {
        // Both separator forms are trimmed, so C:\a\/ becomes C:\a.
        return value.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }
}
