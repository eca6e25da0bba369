/*
 * Maps a protocol entry's type to a color name for XAML bindings: Info is blue, Exception red,
 * Success green, and Debug and any other type black.
 */
using MelnoTec.DATEVconnect;
using TypeWrapper = MelnoTec.DATEVconnect.TypeWrapper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TorroNix.DatevExport
{
    public class ProtocolObjectTypeColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TypeWrapper.Type)
            {
                var type = (TypeWrapper.Type)value;
                switch (type)
                {
                    case TypeWrapper.Type.Debug:
                        return "Black";
                    case TypeWrapper.Type.Info:
                        return "Blue";
                    case TypeWrapper.Type.Exception:
                        return "Red";
                    case TypeWrapper.Type.Success:
                        return "Green";
                    default:
                        return "Black";
                }
            }

            // Values that are not a TypeWrapper.Type, null included, convert to null.
            return null;
        }

        /// <summary>
        /// Used one way only; converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}
