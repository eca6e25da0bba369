/*
 * Turns an array of dashboard configurations into a translated one-line status text by counting
 * active and inactive entries; it converts one way only.
 */
using MelnoTec.Common;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Data;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class DashboardViewInfoConfigConverter : IValueConverter
	{
		public DashboardViewInfoConfigConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Anything other than a configuration array, including null, yields an empty string.
			if (value is DashboardConfiguration[] configs)
			{
				switch (configs.Length)
				{
					case 0:
						return tr._("Keine Konfigurationen verfügbar");

					case 1:
					{
						string result;
						// A null single element reads as inactive.
						if (configs.FirstOrDefault()?.IsActive == true)
						{
							result = tr._("Konfiguration aktiv");
						}
						else
						{
							result = tr._("Konfiguration inaktiv");
						}

						return result;
					}

					default:
					{
						// Example: 3 active and 0 inactive gives the all-active text with 3; 2
						// active and 1 inactive gives the mixed text with both counts; exactly 1
						// and 1 uses its own fixed text.
						var active = configs.Where(a => a.IsActive).Count();
						var inactive = configs.Where(a => !a.IsActive).Count();

						if (inactive == 0)
						{
							return tr._("{0} Konfigurationen aktiv", active);
						}
						else if (active == 0)
						{
							return tr._("{0} Konfigurationen inaktiv", inactive);
						}
						else if (active == 1 && inactive == 1)
						{
							return tr._("1 Konfiguration aktiv, 1 Konfiguration inaktiv");
						}
						else
						{
							return tr._("{0} Konfigurationen aktiv, {1} Konfigurationen inaktiv", active, inactive);
						}
					}
				}
			}

			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Fails an assertion in debug builds and returns null, so only one-way bindings work
			// with this converter.
			Debug.Assert(false);
			return null;
		}
	}
}
