/*
 * Builds the display text for auth entities in WPF bindings, one way only, since ConvertBack
 * returns null. A UserAuthEntityModel is checked first, so its display-name format applies; any
 * other AuthEntityModelBase shows just its Name, and every other value gives an empty string.
 */
using MelnoTec.Common;
using System;
using System.Globalization;
using System.Resources;
using System.Windows.Data;

namespace TorroNix.Config
{
    public class AuthEntityDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var uiAuthEntity = value as UserAuthEntityModel;
            if (uiAuthEntity != null)
            {
                // An empty display name, or one equal to the name, shows only the name; otherwise
                // both appear, so DisplayName "Admins" with Name "adm" gives "Admins (adm)".
                if (string.IsNullOrEmpty(uiAuthEntity.DisplayName) ||
                    string.Equals(uiAuthEntity.DisplayName, uiAuthEntity.Name))
                {
                    return uiAuthEntity.Name;
                }
                return uiAuthEntity.DisplayName + @" (" + uiAuthEntity.Name + @")";
            }
            var authEntity = value as AuthEntityModelBase;
            if (authEntity != null)
            {
                return authEntity.Name;
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
