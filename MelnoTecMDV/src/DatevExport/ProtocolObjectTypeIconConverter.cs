/*
 * Maps a protocol entry's type to an application-relative icon resource path, so an XAML binding
 * can turn the entry's type into a 16-pixel image source.
 */
using MelnoTec.DATEVconnect;
using TypeWrapper = MelnoTec.DATEVconnect.TypeWrapper;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorroNix.DatevExport
{
    /// <summary>
    /// Icon path per protocol type; Debug and Info share the info icon, unknown types get an empty
    /// string, and non-type values yield null.
    /// </summary>
    public class ProtocolObjectTypeIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type check also rejects null and boxed values of other types, so both fall
            // through to the null return below.
            if (value is TypeWrapper.Type)
            {
                var type = (TypeWrapper.Type)value;
                switch (type)
                {
                    case TypeWrapper.Type.Debug:
                        return "/Resources/mse/info-16.png";
                    case TypeWrapper.Type.Info:
                        return "/Resources/mse/info-16.png";
                    case TypeWrapper.Type.Exception:
                        return "/Resources/mse/error_warn-16.png";
                    case TypeWrapper.Type.Success:
                        return "/Resources/mse/dot_green-16.png";
                    // Warning has no case here, so it also gets the empty string.
                    default:
                        return string.Empty;
                }
            }

            return null;
        }

        /// <summary>
        /// Only one-way conversion is done; any value passed back from the target becomes null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}
