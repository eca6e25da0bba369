/*
 * Code-behind for the chart configuration view; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart.Views
	{
	/// <summary>
	/// Logik für ChartConfigurationControl.xaml
	/// </summary>
	public partial class ChartConfigurationControl : UserControl
		{
		#region ctor

		public ChartConfigurationControl()
			{
			InitializeComponent();
			}

		#endregion
		}
	}
