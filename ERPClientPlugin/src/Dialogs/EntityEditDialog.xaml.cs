/*
 * Hosts the entity editor as a modal-style window whose DataContext is an EntityEditModel, sizing
 * it from the parent window's screen and handing layout, preview and cancel decisions to that
 * model. The constructor sets temporary size caps and builds the layout. Window_Loaded then sets
 * the final size or maximizes. OnContentRendered lifts the caps and queues the preview. Closing
 * asks the model whether the window may close.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
	/// <summary>
	/// Interaction logic for EntityEditDialog.xaml
	/// </summary>
	internal partial class EntityEditDialog : Window
	{
		/// <summary>
		/// Target size worked out in the constructor and applied in Window_Loaded once the model is
		/// known to need a preview or full screen.
		/// </summary>
		private double _width;
		private double _height;


		public EntityEditDialog(IParentWindow pwin, EntityEditModel model)
		{
			DataContext = model;
			InitializeComponent();
			this.GetWindowSize(pwin.Handle, out double fontSize, out double dpiScale);
			this.MaxHeight = fontSize * 0.75;
			this.MaxWidth = dpiScale * 0.75;

			// The height is capped at 0.9 of the first value from GetWindowSize, and widths below
			// use the second value in the same way.
			_height = fontSize * 0.9;
			MaxHeight = _height;
			editCtrl.previewArea.MinHeight = fontSize * 0.5;

			_width = dpiScale * 0.9;
			MaxWidth = _width;

			// Starting width before any content measuring; Window_Loaded may replace it with
			// _width.
			Width = 500d;
			// If layout init fails, the error is logged and shown, and the window closes as soon
			// as it is shown.
			try
			{
				model?.InitLayoutCtrl();
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				Message.ErrorBox(this, ex.Unwrap().Message, tr._("Fehler bei EntityEdit.InitLayoutCtrl"));
				Dispatcher.BeginInvoke(new Action(Close));
			}
		}

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);
			// After the first render the window stops following its content size, so later content
			// changes do not resize it.
			if (SizeToContent != SizeToContent.Manual)
			{
				SizeToContent = SizeToContent.Manual;
			}
			this.MaxWidth = double.PositiveInfinity;
			this.MaxHeight = double.PositiveInfinity;
			// The preview is built in a later dispatcher pass, after rendering, rather than inside
			// the render callback.
			Dispatcher.BeginInvoke(new Action(() => { if (this.DataContext is EntityEditModel model) model.InitPreview(false); }));
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var model = this.DataContext as EntityEditModel;
			if (model != null && (model.HasPreview || model.ShowFullScreen))
			{
				// Collects the rendered width of each tab's content, for example tabs of 300 and
				// 420 give a preview width of 420.
				var widths = 
					(editCtrl.contentCtrl.Content as DXTabControl)?.Items.OfType<DXTabItem>()
						.Select(x => (x.Content as FrameworkElement)?.ActualWidth ?? 0d)
						.ToArray();
				editCtrl.preview.Width = widths?.Any() == true ? widths.Max() : 0d;
				this.SizeToContent = SizeToContent.Manual;
				this.Width = _width;
				this.Height = _height;
				editCtrl.previewArea.MinHeight = 100;
				// NaN returns the preview to automatic width once the window has its fixed size.
				editCtrl.preview.Width = double.NaN;
				this.MinWidth = 800;
			}
			else
			{
				this.MinWidth = 550;
			}

			if (model?.ShowFullScreen == true)
			{
				this.WindowState = WindowState.Maximized;
				this.MaxWidth = double.PositiveInfinity;
				this.MaxHeight = double.PositiveInfinity;
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				if (this.DataContext is EntityEditModel model)
				{
					// A false result from DoCancel keeps the window open. If DoCancel throws, the
					// error is only logged and the window closes.
					if (!model.DoCancel())
                    {
						e.Cancel = true;
                    }
				}
			}
			catch(Exception ex)
			{
				Logging.WriteException(ex);
			}
		}
	}
}
