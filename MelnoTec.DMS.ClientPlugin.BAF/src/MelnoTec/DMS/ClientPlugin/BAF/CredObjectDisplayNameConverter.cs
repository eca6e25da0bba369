/*
 * WPF one-way converter that gives the display name for a credential object. A BAF object shows
 * its Name. The custom "NtlmCredentials" object shows a translated integrated-login name instead.
 */
using System;
using System.Globalization;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API.Credentials;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public class CredObjectDisplayNameConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BAFCredObject obj)
            {
                // Both conditions must hold: the Custom type, and the name matched ignoring case.
                // Only then is the translated name used.
                if (obj.Type == CredObjectType.Custom && string.Equals(obj.Name, "NtlmCredentials", StringComparison.OrdinalIgnoreCase))
                    return tr._("BAF.Dialog.CredObject.Integrated.DisplayName");

                return obj.Name;
            }
            if (value is ICredentialObject cObj)
                return cObj.DisplayName;
            // Unrecognised values fall back to ToString(), and null stays null.
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
