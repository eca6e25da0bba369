/*
 * One-way binding converter that turns an export format key into display text. CSV and PAC map to
 * the tr._ results for fixed keys. Other strings are logged at debug level, and every unmatched
 * value yields an empty string. ConvertBack throws.
 */
using MelnoTec.Common;
using System;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Generic
{
    internal class GenericExportFormatDisplayConverter : IValueConverter
    {
        public GenericExportFormatDisplayConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string exportFormat)
            {
                if (string.Equals(exportFormat, GenericAdditionalConfig.CSV_EXPORT))
                {
                    return tr._("CsvExportFormat");
                }
                else if (string.Equals(exportFormat, GenericAdditionalConfig.PAC_EXPORT))
                {
                    return tr._("PacExportFormat");
                }
                    
                else
                {
                    Logging.WriteDebug("Generic export: Unexpected export format {0} encountered! ", exportFormat);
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
