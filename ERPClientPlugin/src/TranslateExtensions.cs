using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The translation of a text (tr._) written as a call on the text itself.
    /// </summary>
    internal static class TranslateExtensions
    {
        public static string tr(this string text) => Common.tr._(text);

        public static string L(this string text) => Common.tr._(text);

        public static string LFormat(this string text, params object[] args) => Common.tr._(text, args);
    }
}
