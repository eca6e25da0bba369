using System.Globalization;

namespace MelnoTec.DMS.ClientPlugin.ERP.Forms
{
    /// <summary>
    /// Display formats and masks of the form editors, from the current culture.
    /// </summary>
    internal static class FormatTextHelper
    {
        public static string GetDateDisplayFormat() => CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

        public static string GetDateTimeDisplayFormat() => CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

        public static string GetTimeDisplayFormat() => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

        /// <summary>
        /// Numeric mask with two decimal places and group separators.
        /// </summary>
        public static string GetDecimalMask() => "n2";
    }
}
