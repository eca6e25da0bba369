/*
 * Shared static commands for editors: moving keyboard focus onward, clearing an editor, and
 * opening its value as a link, mail address or phone call. Each editor command takes the BaseEdit
 * as its parameter and reads its EditValue. The second lambda is the can-execute check, which
 * disables the command for an empty value.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;

// ReSharper disable LocalizableElement
namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public static class GlobalCommands
	{
		public static DelegateCommand MoveFocusCommand = new DelegateCommand(() => {
			var focusMoveDirection = System.Windows.Input.FocusNavigationDirection.Next;
			var request = new TraversalRequest(focusMoveDirection);
			var elementWithFocus = Keyboard.FocusedElement as UIElement;
			elementWithFocus?.MoveFocus(request);
		});

		/// <summary>
		/// Enabled when the value's string form is non-empty, so a non-string value such as 0 (text
		/// "0") still enables clearing.
		/// </summary>
		public static DelegateCommand<BaseEdit> ClearEditCommand = new DelegateCommand<BaseEdit>(
			e => { if (e != null) e.EditValue = null; },
			e => !string.IsNullOrEmpty(e?.EditValue?.ToString()));

		public static DelegateCommand<BaseEdit> OpenURLCommand = new DelegateCommand<BaseEdit>(
			e => {
				var url = e?.EditValue as string;
				try {
					Process.Start(url);
				} catch (Exception ex) {
					Logging.WriteException(ex);
					Message.ErrorBox(e, tr._("{0}", ex.Unwrap().Message), tr._("Unable to open URL"));
				}
			},
			e => !string.IsNullOrEmpty(e?.EditValue as string));
		
		/// <summary>
		/// Prefixes the value with mailto: and passes it to Process.Start; failures are logged and
		/// shown in an error box owned by the editor.
		/// </summary>
		public static DelegateCommand<BaseEdit> OpenMailCommand = new DelegateCommand<BaseEdit>(
			e => {
				string url = "mailto:" + (e?.EditValue as string);
				try {
					Process.Start(url);
				} catch (Exception ex) {
					Logging.WriteException(ex);
					Message.ErrorBox(e, tr._("{0}",ex.Unwrap().Message), tr._("Unable to open URL"));
				}
			},
			e => !string.IsNullOrEmpty(e?.EditValue as string));
		
		public static DelegateCommand<BaseEdit> MakeCallCommand = new DelegateCommand<BaseEdit>(
			e => {
				string telNr = e?.EditValue as string;
				var wnd = Window.GetWindow(e);
				// When the editor sits in an EmbeddedDialog, its Owner is passed to MakeCall
				// instead of the dialog itself.
				if (wnd is EmbeddedDialog ed)
				{
					wnd = ed.Owner;
				}
				Helper.MakeCall(wnd, telNr);
			},
			e => !string.IsNullOrEmpty(e?.EditValue as string));
	}
}
