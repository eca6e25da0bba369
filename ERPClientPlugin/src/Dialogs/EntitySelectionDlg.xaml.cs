/*
 * Sizes the entity selection window so it cannot exceed 0.9 of two values taken from the parent
 * window's screen until its content has rendered. After that the caps are removed and sizing
 * becomes manual.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
	/// <summary>
	/// Interaction logic for EntitySelectionDlg.xaml
	/// </summary>
	internal partial class EntitySelectionDlg : Window
	{
		public EntitySelectionDlg(IParentWindow pwin)
		{
			InitializeComponent();
			var scr = System.Windows.Forms.Screen.FromHandle(pwin.Handle);

			this.GetWindowSize(pwin.Handle, out double fontSize, out double dpiScale);
			this.MaxHeight = fontSize * 0.9;
			this.MaxWidth = dpiScale * 0.9;

		}

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);
			if (SizeToContent != SizeToContent.Manual)
			{
				SizeToContent = SizeToContent.Manual;
			}
			this.MaxWidth = double.PositiveInfinity;
			this.MaxHeight = double.PositiveInfinity;
		}

	}
}
