/*
 * Window hosting the chart view. Whenever its data context changes, it detaches the inner chart
 * control from the old ChartWindowModel and attaches it to the new one, which the model needs
 * before it can export or copy.
 */
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Chart.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart.Views
	{
	/// <summary>
	/// Logik für ChartWindow.xaml
	/// </summary>
	internal partial class ChartWindow : EmbeddedDialog
		{
		#region ctor

		public ChartWindow()
			{
			InitializeComponent();

			DataContextChanged += ChartWindow_DataContextChanged;
			}

		/// <summary>
		/// Clearing the old model's reference makes that model's export and copy return early from
		/// then on.
		/// </summary>
		private void ChartWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
			{
			if (e.OldValue is ChartWindowModel oldmodel)
				oldmodel.ChartControl = null;
			if (e.NewValue is ChartWindowModel newmodel)
				newmodel.ChartControl = chartControl.chartControl;
			}

		#endregion
		}
	}
