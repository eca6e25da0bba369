/*
 * Dialog service that, when a dialog window has no WPF owner, sets the active native window as its
 * owner through WindowInteropHelper. The dialog is then owned by, and kept in front of, the host
 * window.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Interop;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public class InteropDialogService : DialogService
	{
		public InteropDialogService() : base() { }

		protected override Window CreateDialogWindow(object view)
		{
			Window result = base.CreateDialogWindow(view);
			if (result.Owner == null)
			{
				WindowInteropHelper helper = new WindowInteropHelper(result);
				helper.Owner = NativeMethods.GetActiveWindow();
			}

			return result;
		}
	}
}
