/*
 * Converts the plugin's pivot model enums to and from the matching DevExpress pivot grid enums so
 * XAML bindings can use either side. Both IValueConverter methods go to one private dispatcher. It
 * tests the runtime type of the value and the requested target type in a fixed order, and it hands
 * each match to PivotTypeConversions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot
{
	public class PivotEnumsConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Convert(value, targetType);
		}
		/// <summary>
		/// ConvertBack can reuse the same dispatcher because the branch is picked from the value's
		/// type and targetType, not from the direction of the call.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Convert(value, targetType);
		}

		private object Convert(object value, Type targetType)
		{
			// Each check handles one enum in one direction. A value of a known type with some
			// other targetType falls through to the later checks and finally to the exception.
			if (value is Models.PivotFieldGroupInterval valueAsPivotFieldGroupInterval)
			{
				if (targetType == typeof(DevExpress.Xpf.PivotGrid.FieldGroupInterval))
				{
					return PivotTypeConversions.ToDX(valueAsPivotFieldGroupInterval);
				}
			}
			if (value is DevExpress.Xpf.PivotGrid.FieldGroupInterval valueAsDXFieldGroupInterval)
			{
				if (targetType == typeof(Models.PivotFieldGroupInterval))
				{
					return PivotTypeConversions.FromDX(valueAsDXFieldGroupInterval);
				}
			}

			if (value is Models.PivotFieldArea valueAsPivotFieldArea)
			{
				if (targetType == typeof(DevExpress.Xpf.PivotGrid.FieldArea))
				{
					return PivotTypeConversions.ToDX(valueAsPivotFieldArea);
				}
			}
			if (value is DevExpress.Xpf.PivotGrid.FieldArea valueAsDXFieldArea)
			{
				if (targetType == typeof(Models.PivotFieldArea))
				{
					return PivotTypeConversions.FromDX(valueAsDXFieldArea);
				}
			}

			if (value is Models.PivotSortOrder valueAsPivotSortOrder)
			{
				if (targetType == typeof(DevExpress.Xpf.PivotGrid.FieldSortOrder))
				{
					return PivotTypeConversions.ToDX(valueAsPivotSortOrder);
				}
			}
			if (value is DevExpress.Xpf.PivotGrid.FieldSortOrder valueAsDXSortOrder)
			{
				if (targetType == typeof(Models.PivotSortOrder))
				{
					return PivotTypeConversions.FromDX(valueAsDXSortOrder);
				}
			}

			// PivotTotalsLocation maps to two separate grid enums, so only targetType chooses
			// column or row. For example, a PivotTotalsLocation with targetType
			// FieldRowTotalsLocation skips this branch and reaches ToDXRows below.
			if (value is Models.PivotTotalsLocation valueAsPivotTotalsLocation1)
			{
				if (targetType == typeof(DevExpress.Xpf.PivotGrid.FieldColumnTotalsLocation))
				{
					return PivotTypeConversions.ToDXColumns(valueAsPivotTotalsLocation1);
				}
			}
			if (value is DevExpress.Xpf.PivotGrid.FieldColumnTotalsLocation valueAsDXTotalsLocation2)
			{
				if (targetType == typeof(Models.PivotTotalsLocation))
				{
					return PivotTypeConversions.FromDX(valueAsDXTotalsLocation2);
				}
			}

			if (value is Models.PivotTotalsLocation valueAsPivotTotalsLocation3)
			{
				if (targetType == typeof(DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation))
				{
					return PivotTypeConversions.ToDXRows(valueAsPivotTotalsLocation3);
				}
			}
			if (value is DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation valueAsDXTotalsLocation4)
			{
				if (targetType == typeof(Models.PivotTotalsLocation))
				{
					return PivotTypeConversions.FromDX(valueAsDXTotalsLocation4);
				}
			}

			// Reached for any unmatched pair.
			throw new InvalidOperationException();
		}
	}
}
