/*
 * Holds the process-wide translator and routes every lookup through it, returning the source text
 * when none is set. Each helper translates first and then applies string.Format only when
 * arguments are given, so text with literal braces and no arguments comes back untouched.
 * Assigning Instance moves the subscription to the new translator's LanguageChanged and raises the
 * static LanguageChanged at once. The extension overloads ignore the translator they are called on
 * and use Instance.
 */
using System;
using System.Resources;

namespace MelnoTec.Common
{
    public static class Translations
    {
        public static event EventHandler LanguageChanged;

        private static ITranslation instance;
        public static ITranslation Instance
        {
            get
            {
                return instance;
            }

            // The event fires on every assignment, including null or the same object again, so
            // subscribers can refresh their texts at once.
            set
            {
                // Unsubscribing the old translator first keeps a replaced translator from raising
                // this class's event later.
                if (instance != null)
                {
                    instance.LanguageChanged -= Instance_LanguageChanged;
                }

                instance = value;

                if (instance != null)
                {
                    instance.LanguageChanged += Instance_LanguageChanged;
                }

                Instance_LanguageChanged(instance, null);
            }
        }

        /// <summary>
        /// Example: Translate("{0} files", 3) formats the translated pattern with 3, giving "3
        /// files" when no translator is set. A pattern whose placeholders reach past the given args
        /// makes string.Format throw a FormatException.
        /// </summary>
        public static string Translate(string text, params object[] args)
        {
            if (Instance != null)
            {
                text = Instance.Translate(text);
            }

            if (args != null && args.Length > 0)
            {
                text = string.Format(text, args);
            }

            return text;
        }

        /// <summary>
        /// Same as Translate, but the context is passed to the translator so identical source texts
        /// can translate differently.
        /// </summary>
        public static string TranslateWithContext(string context, string text, params object[] args)
        {
            if (Instance != null)
            {
                text = Instance.Translate(context, text);
            }

            if (args != null && args.Length > 0)
            {
                text = string.Format(text, args);
            }

            return text;
        }

        public static string TranslatePlural(string text, string pluralText, long n, params object[] args)
        {
            if (Instance != null)
            {
                text = Instance.TranslatePluralString(text, pluralText, n);
            }
            else
            {
                // Without a translator only n == 1 picks the singular, so n = 0 and n = 2 both
                // give pluralText.
                text = n == 1 ? text : pluralText;
            }

            if (args != null && args.Length > 0)
            {
                text = string.Format(text, args);
            }

            return text;
        }

        public static string TranslatePluralWithContext(string context, string text, string pluralText, long n, params object[] args)
        {
            if (Instance != null)
            {
                text = Instance.TranslatePluralString(context, text, pluralText, n);
            }
            else
            {
                text = n == 1 ? text : pluralText;
            }

            if (args != null && args.Length > 0)
            {
                text = string.Format(text, args);
            }

            return text;
        }

        public static string MarkForTranslation(string text) // no/noop translation, just to identity for translation
        {
            // this returns the original text because it is only used to mark the strings as translatable and to context them, but it should not alter the string!
            return text;
        }

        /// <summary>
        /// The extension form lets code holding an ITranslation call these helpers. The receiver is
        /// not used, so the result always comes from the static Instance, even when iTranslation is
        /// another object or null.
        /// </summary>
        public static string Translate(this ITranslation iTranslation, string text, params object[] args)
        {
            return Translate(text, args);
        }

        public static string TranslateWithContext(this ITranslation iTranslation, string context, string text, params object[] args)
        {
            return TranslateWithContext(context, text, args);
        }

        public static string TranslatePlural(this ITranslation iTranslation, string text, string pluralText, long n, params object[] args)
        {
            return TranslatePlural(text, pluralText, n, args);
        }

        public static string TranslatePluralWithContext(this ITranslation iTranslation, string context, string text, string pluralText, long n, params object[] args)
        {
            return TranslatePluralWithContext(context, text, pluralText, n, args);
        }

        public static string MarkForTranslation(this ITranslation iTranslation, string text) // no/noop translation, just to identity for translation
        {
            return MarkForTranslation(text);
        }

        /// <summary>
        /// The sender is the current instance and the args are null, also when this is raised from
        /// the setter. With no subscribers the null-conditional call does nothing.
        /// </summary>
        private static void Instance_LanguageChanged(object sender, EventArgs e)
        {
           LanguageChanged?.Invoke(instance, null);
        }
    }
}
