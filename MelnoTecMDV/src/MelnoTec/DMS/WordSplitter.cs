using System.Linq;
using System.Text.RegularExpressions;

namespace MelnoTec.DMS
{
    /// <summary>
    /// Splits a text into its words (runs of letters, digits and '_'), in the order they stand.
    /// </summary>
    internal static class WordSplitter
    {
        public static string[] Split(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new string[0];
            return Regex.Split(text, @"\W+").Where(w => w.Length > 0).ToArray();
        }
    }
}
