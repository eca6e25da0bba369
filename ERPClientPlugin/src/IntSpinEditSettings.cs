/*
 * Editor settings that make a DevExpress spin editor produce int values. Also defines a one-way
 * converter that shows a header above an editor only when the given int is greater than 1.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public class IntSpinEditSettings : SpinEditSettings
	{
		public IntSpinEditSettings() { }

		protected override void AssignToEditCore(IBaseEdit edit)
		{
			base.AssignToEditCore(edit);

			// Only a SpinEdit gets the int value type; other editors keep whatever the base
			// settings assigned.
			if (edit is DevExpress.Xpf.Editors.SpinEdit)
			{
				(edit as DevExpress.Xpf.Editors.SpinEdit).EditValueType = typeof(int);
			}
		}
	}

	public class IntToHeaderLocationConverter : IValueConverter
	{
		public IntToHeaderLocationConverter() { }

		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any non-int value, including null, gives no header.
			if (!(value is int))
				return HeaderLocation.None;

			// For example, 2 or more gives Top, while 1, 0 or a negative value gives None.
			if ((int)value > 1)
				return HeaderLocation.Top;
			else
				return HeaderLocation.None;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only; binding back from a header location is not supported.
			throw new System.NotSupportedException();
		}
	}
}
