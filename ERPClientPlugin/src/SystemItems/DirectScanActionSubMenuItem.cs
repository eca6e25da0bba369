/*
 * Offers a direct scan entry on an action submenu: choosing it starts a DirectScanImporter for the
 * menu's action, and any failure is logged and shown to the user as an error message.
 */
using System;
using System.Windows;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Scan_Import;
using MelnoTec.ERP.Connection;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
	internal class DirectScanActionSubMenuItem : ActionSubMenuItem
	{
		public DirectScanActionSubMenuItem(ConnectionAddon addon, ERPViewAction action) : base(addon, action)
		{
			Name = "_(Direct Scan)".tr();
		}

		protected override void PerformAction(IParentWindow pwin)
		{
			try
			{
				var importer = new DirectScanImporter(pwin, Addon, Action, false);

				importer.Import(-1, null);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);

				// The application window shows the message when one exists; otherwise a standalone
				// error box shows the unwrapped exception's message.
				IParentWindow parentWindow = Helper.MelveVo.GetAppWindow();
				if (parentWindow != null)
				{
					parentWindow.ShowMessage(ex.Message, "_(Error)".tr(), MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else
				{
					MelnoTec.Common.WPF.Message.ErrorBox(null, ex.Unwrap().Message, "_(Error)".tr());
				}
			}
		}
	}
}
