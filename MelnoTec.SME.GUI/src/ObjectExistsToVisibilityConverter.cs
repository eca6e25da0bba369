/*
 * Binding converter that makes an element Visible when the bound value is non-null, or when it is
 * null if Inverse is set. In every other case it returns Hidden or Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MelnoTec.SME.GUI
{
    public class ObjectExistsToVisibilityConverter : IValueConverter
    {
        private bool m_inverse;

        public bool Inverse { 
            get => this.m_inverse;
            set => this.m_inverse = value;
        }

        /// <summary>
        /// Defaults to true, so the other case yields Hidden, which keeps the element's layout
        /// space; set it false for Collapsed, which frees that space.
        /// </summary>
        private bool m_HiddenInsteadOfCollapsed = true;

        /// <summary>
        /// Gets or sets if object to bool is hidden instead of collapsed
        /// </summary>
        public bool HiddenInsteadOfCollapsed
        {
            get => m_HiddenInsteadOfCollapsed;
            set => m_HiddenInsteadOfCollapsed = value;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, with Inverse set, a non-null value and the default settings give
            // Hidden.
            if (this.Inverse)
            {
                return value == null ? Visibility.Visible : this.HiddenInsteadOfCollapsed ? Visibility.Hidden : Visibility.Collapsed;
            }
            else
            {
                return value != null ? Visibility.Visible : this.HiddenInsteadOfCollapsed ? Visibility.Hidden : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// One way only: ConvertBack always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
