using System.Globalization;

namespace TorroNix
{
    /// <summary>
    /// The input-mask language of metadata fields (as in edit masks: 0 9 # L ? &amp; C A a take input,
    /// &lt; &gt; | set the case, \ escapes, . , : / $ stand for the culture's separators and currency
    /// sign) and the characters the database stores instead of the culture's.
    /// </summary>
    internal static class MaskConstants
    {
        public const char Escape = '\\';
        public const char Placeholder = '_';

        public const char MaskDecimalSeparator = '.';
        public const char MaskDigitGroupSeparator = ',';
        public const char MaskTimeSeparator = ':';
        public const char MaskDateSeparator = '/';
        public const char MaskCurrencySign = '$';

        /// <summary>The characters the database keeps (invariant culture).</summary>
        public const char DbDecimalSeparator = '.';
        public const char DbDigitGroupSeparator = ',';
        public const char DbTimeSeparator = ':';
        public const char DbDateSeparator = '/';
        public const char DbCurrencySign = '\u00a4';

        /// <summary>The characters with a meaning in a field's mask.</summary>
        public const string CKSpecialChars = "\\<>|09#L?&CAa.,:/$";

        /// <summary>The characters with a meaning in the editor's mask (escaped when meant literally).</summary>
        public const string DxSpecialChars = "\\<>|09#L?&CAacl.,:/$";

        private const string InputChars = "09#L?&CAa";
        private const string CaseChars = "<>|";

        public static bool AcceptsInput(char maskChar) => InputChars.IndexOf(maskChar) >= 0;

        /// <summary>Case modifiers take no place in the text.</summary>
        public static bool IsVisible(char maskChar) => CaseChars.IndexOf(maskChar) < 0;

        public static string LocalizedDecimalSeparator(CultureInfo culture) => culture.NumberFormat.NumberDecimalSeparator;
        public static string LocalizedDigitGroupSeparator(CultureInfo culture) => culture.NumberFormat.NumberGroupSeparator;
        public static string LocalizedTimeSeparator(CultureInfo culture) => culture.DateTimeFormat.TimeSeparator;
        public static string LocalizedDateSeparator(CultureInfo culture) => culture.DateTimeFormat.DateSeparator;
        public static string LocalizedCurrencySign(CultureInfo culture) => culture.NumberFormat.CurrencySymbol;

        /// <summary>The culture writes the same separators and sign as the database.</summary>
        public static bool ConformsToDb(CultureInfo culture)
            => LocalizedDecimalSeparator(culture) == DbDecimalSeparator.ToString()
               && LocalizedDigitGroupSeparator(culture) == DbDigitGroupSeparator.ToString()
               && LocalizedTimeSeparator(culture) == DbTimeSeparator.ToString()
               && LocalizedDateSeparator(culture) == DbDateSeparator.ToString()
               && LocalizedCurrencySign(culture) == DbCurrencySign.ToString();
    }
}
