using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace TorroNix.FileView
{
    /// <summary>
    /// Converter for the Background Color of a property or action button to a light gray highlight.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class BackgroundConverter : IValueConverter
    {
        #region variables
        /// <summary>
        /// Equal red, green and blue make a neutral gray; 227 of 255 is close to white, so the
        /// highlight stays light.
        /// </summary>
        private const byte m_ColorByte = 227;
        /// <summary>
        /// One brush per converter instance, shared by every bound element that gets the highlight.
        /// </summary>
        private readonly Brush m_Brush = new SolidColorBrush(Color.FromRgb(m_ColorByte, m_ColorByte, m_ColorByte));
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets value indecating if the background should be highlighted.
        /// </summary>
        public bool ShowActiveColorOn { get; set; }

        #endregion

        #region methods
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed bool matching ShowActiveColorOn highlights; null, other types and the
            // opposite value give transparent. With ShowActiveColorOn false, a false value is what
            // highlights.
            if (value != null && value.GetType() == typeof(bool) && (bool)value == ShowActiveColorOn)
            {
                return m_Brush;
            }

            // Transparent rather than null, so the target still receives a valid brush.
            return Brushes.Transparent;
        }

        /// <summary>
        /// Converts the back - not implemented.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding gets null back.
            return null;
        }

        #endregion
    }
}
