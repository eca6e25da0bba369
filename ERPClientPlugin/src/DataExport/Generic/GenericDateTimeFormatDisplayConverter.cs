/*
 * One-way binding converter that turns a date-time format key into display text. SYS and APP map
 * to the tr._ results for fixed keys. Any other string is treated as a culture name and shown as
 * that culture's DisplayName. Non-strings and unknown culture names give an empty string, and
 * ConvertBack throws.
 */
using System;
using System.Windows.Data;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Generic
{
    internal class GenericDateTimeFormatDisplayConverter : IValueConverter
    {
        public GenericDateTimeFormatDisplayConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string lang)
            {
                if (string.Equals(lang, GenericAdditionalConfig.SYSTEM_LANGUAGE))
                {
                    return tr._("SystemLanguage");
                }
                else if (string.Equals(lang, GenericAdditionalConfig.APP_LANGUAGE))
                {
                    return tr._("AppLanguage");
                }
                else
                {
                    try
                    {
                        // GetCultureInfo throws for unknown names; for example, "de-DE" resolves
                        // to the display name of that culture.
                        var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(lang);
                        return cultureInfo.DisplayName;
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteDebug("Generic export: Unexpected export language {0} encountered! Exception: {1}", lang, ex.Message);
                    }
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
