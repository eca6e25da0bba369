/*
 * Multi-binding converter that ANDs its inputs and returns caller-chosen objects for the true and
 * false outcomes rather than plain bools.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP {
    public class BooleanAndConverter : IMultiValueConverter {

        public BooleanAndConverter(object trueObj, object falseObj) {
            TrueObj = trueObj;
            FalseObj = falseObj;
        }
        /// <summary>
        /// The default instance yields the booleans true and false.
        /// </summary>
        public BooleanAndConverter() : this(true, false) { }

        public object TrueObj { get; set; }
        public object FalseObj { get; set; }

        /// <summary>
        /// Only an actual false bool decides the result; null and non-bool items are skipped, so an
        /// empty array gives TrueObj.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            foreach (var item in values)
                if (item is bool && (bool)item == false)
                    return FalseObj;

            return TrueObj;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
