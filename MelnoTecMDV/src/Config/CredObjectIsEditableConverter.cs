/*
 * WPF converter that yields true only for a credential object of Bundle type whose SourceName is
 * null or empty; anything else, including null, yields false, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MelnoTec.DMS.ClientPlugin.API.Credentials;

namespace TorroNix.Config
{
	class CredObjectIsEditableConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var item = value as ICredentialObject;
			return null != item && CredentialObjectType.Bundle == item.Type && string.IsNullOrEmpty(item.SourceName);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
