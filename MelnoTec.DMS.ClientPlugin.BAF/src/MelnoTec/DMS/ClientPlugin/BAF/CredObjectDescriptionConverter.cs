/*
 * WPF one-way converter that gives the description text shown for a credential object. BAF objects
 * use their own Description. The one exception is the custom "NtlmCredentials" object, which gets
 * a translated integrated-login text.
 */
using System;
using System.Globalization;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API.Credentials;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public class CredObjectDescriptionConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BAFCredObject obj)
            {
                // The name is compared ignoring case. Both the Custom type and this name must
                // match for the translated text to replace obj.Description.
                if (obj.Type == CredObjectType.Custom && string.Equals(obj.Name, "NtlmCredentials", StringComparison.OrdinalIgnoreCase))
                    return tr._("BAF.Dialog.CredObject.Integrated.Description");

                return obj.Description;
            }
            if (value is ICredentialObject cObj)
                return cObj.Description;
            // Any other value falls back to its ToString(), and null stays null.
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
