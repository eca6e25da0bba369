/*
 * Two WPF value converters. One turns a language code into a display name, handling the
 * auto-select and debug codes first. The other rewrites a string position by position along a
 * character mask, swapping separator and currency positions between database characters and those
 * of a culture. Its static helpers build a throwaway instance so code outside bindings can run the
 * same conversion.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using MelveVo;
using MelnoTec.Common;

namespace TorroNix
{
    /// <summary>
    /// Language-Converter für Wpf Controller MVVM Bindings.
    /// </summary>
    public class LocalLanguageToStringConverter : IValueConverter
    {
        public LocalLanguageToStringConverter()
        {
        }

        /// <summary>
        /// Konvertiert einen Sprachcode in den Anzeigenamen der Sprache.
        /// </summary>
        /// <param name="value">Anzuzeigender Wert, an das UI übergebene.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    string str = value.ToString();
                    // The auto code shows the localized "Auto" text and the debug code is shown as
                    // is, both before any culture lookup.
                    if (str == TranslationManager.AutoSelectLanguage)
                    {
                        return tr._(Loc.Auto);
                    }
                    if (str == TranslationManager.DebugLanguage)
                    {
                        return TranslationManager.DebugLanguage;
                    }
                    // An unknown culture name throws, and the empty catch turns that into null,
                    // the same result as a null value.
                    return new CultureInfo(str)?.DisplayName;
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Gibt den Wert unverändert zurück.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The display value is returned unchanged and is not mapped back to a code.
            return value;
        }
    }


    public class LocalizedMaskedStringConverter : IValueConverter
    {

        /// <summary>
        /// Mask walked in step with the input; when it is empty or blank, strings pass through
        /// unchanged.
        /// </summary>
        public string CKMask { get; set; }

        /// <summary>
        /// Culture for the localized separators; null falls back to
        /// TranslationManager.CurrentCulture.
        /// </summary>
        public CultureInfo Localization { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A binding's Convert produces the database form (toDb true) and ConvertBack the
            // localized form.
            string str = value as string;
            return Convert(str, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;
            return Convert(str, false);
        }

        /// <summary>
        /// Each visible mask character consumes one input character: separator and currency
        /// positions replace it with the database or localized character, and other positions copy
        /// it. The escape character and invisible mask characters consume none, and the escape
        /// makes the next position copy its input character literally. Example: a mask of two
        /// digits, a decimal-separator position and two digits turns "12x50" into "12", the
        /// database decimal separator, then "50" when toDb is true.
        /// </summary>
        private string Convert (string str, bool toDb)
        {
            // Blank input becomes null, not an empty string.
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(CKMask))
            {
                return str;
            }

            CultureInfo formatCulture = Localization ?? TranslationManager.CurrentCulture;
            // When the culture already matches the database format, both directions return the
            // input unchanged.
            if (MaskConstants.ConformsToDb(formatCulture))
            {
                return str;
            }

            StringBuilder builder = new StringBuilder();
            bool escape = false;
            char maskChar = 'a';
            int strIdx = 0;
            for (int i = 0; i < CKMask.Length; i++)
            {
                // A mask longer than the input stops at the end of the input, so a short value is
                // not padded.
                if (strIdx >= str.Length)
                {
                    break;
                }

                maskChar = CKMask[i];
                if (escape)
                {
                    escape = false;
                    builder.Append(str[strIdx]);
                    strIdx++;
                    continue;
                }

                if (maskChar == MaskConstants.Escape)
                {
                    escape = true;
                    continue;
                }

                if (!MaskConstants.IsVisible(maskChar))
                {
                    continue;
                }

                if (maskChar == MaskConstants.MaskDecimalSeparator)
                {
                    builder.Append(toDb ? MaskConstants.DbDecimalSeparator.ToString() : MaskConstants.LocalizedDecimalSeparator(formatCulture));
                }
                else if (maskChar == MaskConstants.MaskDigitGroupSeparator)
                {
                    builder.Append(toDb ? MaskConstants.DbDigitGroupSeparator.ToString() : MaskConstants.LocalizedDigitGroupSeparator(formatCulture));
                }
                else if (maskChar == MaskConstants.MaskTimeSeparator)
                {
                    builder.Append(toDb ? MaskConstants.DbTimeSeparator.ToString() : MaskConstants.LocalizedTimeSeparator(formatCulture));
                }
                else if (maskChar == MaskConstants.MaskDateSeparator)
                {
                    builder.Append(toDb ? MaskConstants.DbDateSeparator.ToString() : MaskConstants.LocalizedDateSeparator(formatCulture));
                }
                else if (maskChar == MaskConstants.MaskCurrencySign)
                {
                    builder.Append(toDb ? MaskConstants.DbCurrencySign.ToString() : MaskConstants.LocalizedCurrencySign(formatCulture));
                }
                else
                {
                    builder.Append(str[strIdx]);
                }
                strIdx++;
            }

            // Input longer than the mask is appended as is.
            if (strIdx < str.Length)
            {
                // Take over rest of string
                builder.Append(str.Substring(strIdx));
            }

            return builder.ToString();
        }

        public static string ConvertToDb(string str, string ckMask, CultureInfo currentCulture)
        {
            return ConvertInt(true, str, ckMask, currentCulture);
        }

        public static string ConvertFromDb(string str, string ckMask, CultureInfo currentCulture)
        {
            return ConvertInt(false, str, ckMask, currentCulture);
        }

        /// <summary>
        /// Exceptions are logged and become an empty string, while blank input still yields null
        /// from Convert.
        /// </summary>
        private static string ConvertInt(bool toDb, string str, string ckMask, CultureInfo currentCulture = null)
        {
            var conv = new LocalizedMaskedStringConverter{ CKMask = ckMask, Localization = currentCulture };

            try
            {
                return toDb
                    ? conv.Convert(str, null, null, null) as string
                    : conv.ConvertBack(str, null, null, null) as string;
            }
            catch (Exception e)
            {
                Logging.WriteException(e);

                return string.Empty;
            }
        }
    }
}
