/*
 * Turns a bool into the grid's ShowSearchPanelMode, Always or Never, for one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP {
    public class BooleanToShowSearchPanelModeConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any non-null parameter inverts the input, so false with a parameter gives Always.
            var boolValue = parameter == null ? (bool)value : !(bool)value;

            return boolValue ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
