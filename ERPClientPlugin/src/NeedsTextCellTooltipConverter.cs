/*
 * One-way WPF converter that tells whether a bound column needs a text-cell tooltip. It returns
 * true only for an IColumnInfo whose IsTextColumn() is true, and false for anything else,
 * including null.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using MelnoTec.DMS.ClientPlugin.ERP.Models;

    public class NeedsTextCellTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var columnInfo = value as IColumnInfo;
            if (columnInfo != null)
            {
                if (columnInfo.IsTextColumn())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null, so no value flows back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
