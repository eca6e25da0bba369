/*
 * Code-behind for the chart view; its constructor only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart.Views
	{
	/// <summary>
	/// Logik für ChartControl.xaml
	/// </summary>
	public partial class ChartControl : UserControl
		{
		#region ctor

		public ChartControl()
			{
			InitializeComponent();
			}

		#endregion
		}
	}
