/*
 * WPF converter that turns a CredentialObjectType into an icon from the project resources.
 * Account, Organization, Role, Domain and Bundle each get their own icon. A value that is not a
 * CredentialObjectType, including null, gives null, and ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using TorroNix.Properties;

namespace TorroNix.Config
{
    public class CredentialObjectTypeIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is CredentialObjectType)
                switch ((CredentialObjectType)value)
                {
                    case CredentialObjectType.Account:
                        return Resources.CredObjAccount;
                    case CredentialObjectType.Organization:
                        return Resources.CredObjOrg;
                    case CredentialObjectType.Role:
                        return Resources.CredObjRole;
                    case CredentialObjectType.Domain:
                        return Resources.CredObjDomain;
                    case CredentialObjectType.Bundle:
                        return Resources.CredObjBundle;
                    // Enum values outside the five listed, such as ones cast from an integer, get
                    // the account icon rather than null.
                    default:
                        return Resources.CredObjAccount;
                }
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
