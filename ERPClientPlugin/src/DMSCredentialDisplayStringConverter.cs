/*
 * One-way WPF converter that finds the display text for a credential value in one of two lookups.
 * It uses the file credentials when the converter parameter is the boolean true, and the folder
 * credentials otherwise. Any non-credential value converts to null.
 */
using MelnoTec.DMS.ClientPlugin.ERP;
using System;
using System.Linq;
using System.Windows.Data;


namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class DMSCredentialDisplayStringConverter : IValueConverter
    {
        public DMSCredentialDisplayStringConverter()
        {
        }

        public object Convert(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is MelnoTec.ERP.Connection.DMSCredential)
            {
                // Only a boxed bool counts here. A string "True" passed as the parameter therefore
                // selects the folder credentials.
                if (parameter != null && parameter is bool && (bool)parameter == true)
                    return CredHelper.FileCredentials.FirstOrDefault(a => a.Key == (MelnoTec.ERP.Connection.DMSCredential)value).Value;
                else
                    return CredHelper.FolderCredentials.FirstOrDefault(a => a.Key == (MelnoTec.ERP.Connection.DMSCredential)value).Value;
            }
            return null;
        }

        /// <summary>
        /// Conversion is one-way; ConvertBack always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

}
