/*
 * Works as a XAML binding converter that can be written inline, because ProvideValue returns the
 * instance itself. Convert turns the bound value into a double and returns true when it is below
 * the threshold given to the constructor. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace MelnoTec.Common.WPF
{
    internal sealed class LessThan : MarkupExtension, IValueConverter
    {
        private double threshold;
        public LessThan(double value)
            => SetThreshold(value);

        protected double GetThreshold()
            => threshold;
        protected void SetThreshold(double value)
            => threshold = value;

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
        public object Convert(object value, Type targetType,
                                 object parameter, CultureInfo culture)
            => System.Convert.ToDouble(value) < GetThreshold();
        public object ConvertBack(object value, Type targetType,
                                 object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
