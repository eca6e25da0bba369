using System;
using System.Globalization;
using MelnoTec.Common;

namespace TorroNix
{
    /// <summary>
    /// The "--DEBUG--" language: every text shown as its untranslated key in brackets (with its context), so the
    /// places a text comes from can be found on screen.
    /// </summary>
    internal class DebugTranslationInstance : ITranslation
    {
        public event EventHandler LanguageChanged;

        public string Translate(string text) => "[" + text + "]";

        public string Translate(string context, string text) => "[" + context + "|" + text + "]";

        public string TranslatePluralString(string text, string pluralText, long n) => Translate(n == 1 ? text : pluralText);

        public string TranslatePluralString(string context, string text, string pluralText, long n) => Translate(context, n == 1 ? text : pluralText);

        public void SetCulture(CultureInfo cultureInfo) => LanguageChanged?.Invoke(this, EventArgs.Empty);
    }
}
