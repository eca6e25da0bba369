using MelnoTec.Common;

namespace TorroNix
{
    /// <summary>Texts marked for translation where they stand ("_(text)".Translate()).</summary>
    internal static class TranslateExtensions
    {
        public static string Translate(this string text) => tr._(text);
    }
}
