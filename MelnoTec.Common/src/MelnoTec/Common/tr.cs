using System;

namespace MelnoTec.Common
{
    /// <summary>
    /// gettext-style translation calls over <see cref="Translations"/>: _ (gettext), P_ (ngettext),
    /// C_ (pgettext) and PC_ (npgettext). The catalogue is the ITranslation set as Instance.
    /// </summary>
    public static class tr
    {
        public static ITranslation Instance
        {
            get { return Translations.Instance; }
            set { Translations.Instance = value; }
        }

        public static event EventHandler LanguageChanged
        {
            add { Translations.LanguageChanged += value; }
            remove { Translations.LanguageChanged -= value; }
        }

        public static string _(string text, params object[] args)
        {
            return Translations.Translate(text, args);
        }

        public static string P_(string text, string pluralText, long n, params object[] args)
        {
            return Translations.TranslatePlural(text, pluralText, n, args);
        }

        public static string C_(string context, string text, params object[] args)
        {
            return Translations.TranslateWithContext(context, text, args);
        }

        public static string PC_(string context, string text, string pluralText, long n, params object[] args)
        {
            return Translations.TranslatePluralWithContext(context, text, pluralText, n, args);
        }
    }

    /// <summary>
    /// tr._ called on the text: "Version"._(). It stands apart from tr and Translator, whose _ is
    /// also called through "using static", which sees no extension method.
    /// </summary>
    public static class TranslationExtensions
    {
        public static string _(this string text, params object[] args)
        {
            return Translations.Translate(text, args);
        }
    }

    /// <summary>
    /// The same translation calls as <see cref="tr"/>, under the name some parts use.
    /// </summary>
    public static class Translator
    {
        public static ITranslation Instance
        {
            get { return tr.Instance; }
            set { tr.Instance = value; }
        }

        public static string _(string text, params object[] args)
        {
            return tr._(text, args);
        }

        public static string P_(string text, string pluralText, long n, params object[] args)
        {
            return tr.P_(text, pluralText, n, args);
        }
    }
}
