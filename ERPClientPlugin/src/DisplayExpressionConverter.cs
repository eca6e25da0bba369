/*
 * A WPF multi-value converter that turns an expression string into display text. Its values are
 * the expression, an ERPDataInfo, a set of custom function operators and an optional flag. The
 * text is parsed as a DevExpress criteria, rewritten through CriteriaOperaterOperandConverter with
 * the data info and operators, and returned as a string. Converting back yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using MelnoTec.Reporting;
using DevExpress.Data.Filtering;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class DisplayExpressionConverter : System.Windows.Data.IMultiValueConverter
    {
        public DisplayExpressionConverter()
        {
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any unset binding value yields null, and this is checked before the count of values.
            if (values.Any(x => x == DependencyProperty.UnsetValue))
                return null;
            // Three or four values are required. A null expression yields null, while a wrong type
            // for the expression, data info or operators throws; null is accepted for the data
            // info and operators.
            if (values.Length < 3 || values.Length > 4)
                throw new ArgumentException();
            if (values[0] == null)
                return null;
            if (!(values[0] is string) || ((!(values[1] is ERPDataInfo) && values[1] != null) || (!(values[2] is IEnumerable<ICustomFunctionOperator>) && values[2] != null)))
                throw new ArgumentException();

            // A true fourth value skips conversion and returns the raw expression.
            if (values.Length == 4 && values[3] is bool && (bool)values[3])
                return (string)values[0];


            var expressionText = (string)values[0];
            var dataInfo = (ERPDataInfo)values[1];
            // Without data info the raw text is returned unconverted.
            if (dataInfo == null)
                return expressionText;
            var customOperators = (IEnumerable<ICustomFunctionOperator>)values[2];
            try
            {
                var expression = DevExpress.Data.Filtering.CriteriaOperator.Parse(expressionText);
                if (expression == null)
                    return null;
                expression = expression.Accept(new CriteriaOperaterOperandConverter(dataInfo, false, null, customOperators));
                return expression.ToString();
            }
            catch (Exception ex)
            {
                // Parse or rewrite errors are logged and the raw text is returned, so a bad
                // expression still displays.
                MelnoTec.Common.Logging.WriteException(ex);
                return expressionText;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: no values are produced for the sources.
            return new object[0];
        }
    }
}
