/*
 * Describes one tab: its header, the controls it holds, and a Visibility that can be bound to
 * those controls. AddControl gathers the controls whose own Visibility is bound into a
 * multi-binding. Finish must be called after the last control to attach that binding, and without
 * any bound controls the tab stays Visible. The nested converter collapses the tab as soon as any
 * source is null, false or not Visible.
 */
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	public class TabInfo : DependencyObject
	{
		public TabInfo()
		{
			IsVisibleBinding = new System.Windows.Data.MultiBinding();
			IsVisibleBinding.Converter = new MultiVisibilityConverter();
		}

		public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(TabInfo), new FrameworkPropertyMetadata(Visibility.Visible));
		public Visibility Visibility
		{
			get { return (Visibility)GetValue(VisibilityProperty); }
			set { SetValue(VisibilityProperty, value); }
		}

		public System.Windows.Data.MultiBinding IsVisibleBinding { get; }

		public string Header { get; set; }
		private List<FrameworkElement> m_ctrls = new List<FrameworkElement>();

		public bool IsSingleControl { get { return m_ctrls?.Count == 1; } }
		public void AddControl(FrameworkElement ctrl)
		{
			m_ctrls.Add(ctrl);

			// Controls with a fixed visibility are not tracked, so they never hide the tab.
			if (System.Windows.Data.BindingOperations.GetBinding(ctrl, FrameworkElement.VisibilityProperty) != null)
			{
				this.IsVisibleBinding.Bindings.Add(new System.Windows.Data.Binding("Visibility") { Source = ctrl });
			}
		}

		public void Finish()
		{
			if (IsVisibleBinding.Bindings.Count > 0)
			{
				System.Windows.Data.BindingOperations.SetBinding(this, VisibilityProperty, IsVisibleBinding);
			}
		}

		public IEnumerable<FrameworkElement> Controls
		{
			get
			{
				return m_ctrls;
			}
		}

		public class MultiVisibilityConverter : System.Windows.Data.IMultiValueConverter
		{
			public MultiVisibilityConverter()
			{
			}

			/// <summary>
			/// Inputs Visible and Hidden give Collapsed, true and Visible give Visible, and an
			/// empty input list gives Visible.
			/// </summary>
			public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				foreach (var v in value)
				{
					if (v == null)
					{
						return Visibility.Collapsed;
					}

					if (v is bool b)
					{
						if (!b) return Visibility.Collapsed;
						continue;
					}

					if (v is Visibility vis && vis != Visibility.Visible)
					{
						return Visibility.Collapsed;
					}
				}

				return Visibility.Visible;
			}

			public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
			{
				return null;
			}
		}
	}
}
