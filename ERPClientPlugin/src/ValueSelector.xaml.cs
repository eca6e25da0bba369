/*
 * Defines a bindable item that pairs a value with its label, and a multi-value converter that
 * reports whether all bound values are equal.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;

namespace MelnoTec.DMS.ClientPlugin.ERP;

/// <summary>
/// Content and DisplayName are dependency properties, so XAML can bind to them and receive change
/// notifications.
/// </summary>
public class ValueSelectorItem : DependencyObject
{
	public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ValueSelectorItem));

	public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(ValueSelectorItem));

	public object Content
	{
		get
		{
			return GetValue(ContentProperty);
		}
		set
		{
			SetValue(ContentProperty, value);
		}
	}

	public string DisplayName
	{
		get
		{
			return (string)GetValue(DisplayNameProperty);
		}
		set
		{
			SetValue(DisplayNameProperty, value);
		}
	}
}
public class ValuesEqualConverter : IMultiValueConverter
{
	/// <summary>
	/// Returns true only when every value matches the first one. When the first is null, all must
	/// be null; otherwise values[0].Equals decides. An empty array gives false and a single value
	/// gives true. For example, {1, 1} is true, while {1, "1"} is false because a boxed int does
	/// not equal a string.
	/// </summary>
	public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		if (values.Length == 0)
		{
			return false;
		}
		if (values[0] == null)
		{
			return values.All((object a) => a == null);
		}
		return values.All((object a) => values[0].Equals(a));
	}

	/// <summary>
	/// One-way only: it returns null and pushes nothing back to the sources.
	/// </summary>
	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
	{
		return null;
	}
}
