/*
 * Maps a bool to a DevExpress HeaderLocation for one-way bindings: true shows the header at the
 * top, anything else hides it.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DevExpress.Xpf.Core;

namespace MelnoTec.DMS.ClientPlugin.ERP {
    public class BoolToHeaderLocationConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A null or non-bool value falls back to None instead of throwing.
            if (!(value is bool))
                return HeaderLocation.None;

            return (bool)value ? HeaderLocation.Top : HeaderLocation.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }

    }
}
