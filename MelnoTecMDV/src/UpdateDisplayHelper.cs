/*
 * Shows a dialog about an available client update on the parent window's dispatcher, choosing
 * between an installer variant and a portable variant. Either dialog runs the callback only when
 * the user picks the Yes button.
 */
using TorroNix.Models;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using System;
using System.Collections.Generic;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
	static class UpdateDisplayHelper
	{
		/// <summary>
		/// Set only while ShowUpdateInformation runs, and cleared in finally as soon as the dialog
		/// is queued, so it blocks only calls that re-enter during that synchronous part.
		/// </summary>
		private static bool m_UIAreadShownWarning = false;
		public static void ShowUpdateInformation(IParentWindow wnd, Dictionary<string, string> updateInformation, bool asInstalled, Action callback = null)
		{
			try
			{
				if (m_UIAreadShownWarning == false)
				{
					m_UIAreadShownWarning = true;

					if (asInstalled)
					{
						_showAsInstalled(wnd, updateInformation, callback);
					}
					else
					{
						_showAsPortable(wnd, updateInformation, callback);
					}
				}
			}
			finally
			{
				m_UIAreadShownWarning = false;
			}
		}

		private static void _showAsInstalled(IParentWindow wnd, Dictionary<string, string> updateInformation, Action callback)
		{
			// ShowUpdateInformation spawns a Modal Dialog, therefore we use BeginInvoke
			wnd.InvokeAsync(new Action(() => {
				var data = new SimpleTaskDialogModel(tr._("Information")) { CheckBoxVisible = false };

				// With a valid signature the user may install or cancel; otherwise the failure
				// text is shown and Download is the only button.
				if (updateInformation.IsValidSignature())
				{
					data.AddControl(new SimpleTaskHTMLLabel() { Text = updateInformation.Title(), Description = updateInformation.InfoMessageInstaller() });
					data.AddControl(new SimpleTaskButton() { Text = tr._("Install now"), Description = tr._("Updates the client to the recent version and restarts the client"), Result = SimpleTaskResult.Yes });
					data.AddControl(new SimpleTaskButton() { Text = tr._("Cancel"), Description = tr._("Does no action with the recent version"), Result = SimpleTaskResult.No });
				}
				else
				{
					data.AddControl(new SimpleTaskHTMLLabel() { Text = updateInformation.Title(), Description = tr._("Updating the client failed") + "\n" + updateInformation.InfoMessageInstaller() });
					data.AddControl(new SimpleTaskButton() { Text = tr._("Download"), Result = SimpleTaskResult.Yes });
				}

				SimpleTaskDialog dialog = new SimpleTaskDialog()
				{
					DataContext = data
				};

				wnd.HostDialog(dialog);

				// The result is read after HostDialog returns; any choice other than Yes ends
				// without calling back.
				if (data.Result == SimpleTaskResult.Yes)
				{
					callback?.Invoke();
				}
			}));
		}

		private static void _showAsPortable(IParentWindow wnd, Dictionary<string, string> updateInformation, Action callback)
		{
			// ShowUpdateInformation spawns a Modal Dialog, therefore we use BeginInvoke
			wnd.InvokeAsync(new Action(() => {
				// The default result is Cancel, so closing through Ignore never runs the callback.
				var data = new SimpleTaskDialogModel(tr._("Information")) { ButtonText = tr._("Ignore"), Result = SimpleTaskResult.Cancel };
				data.AddControl(new SimpleTaskHTMLLabel() { Text = updateInformation.Title(), Description = updateInformation.InfoMessagePortable() });
				// Without a link name there is no Download button, so the callback cannot run.
				if (!string.IsNullOrWhiteSpace(updateInformation.LinkName()))
				{
					data.AddControl(new SimpleTaskButton() { Text = tr._("Download"), Result = SimpleTaskResult.Yes });
				}

				SimpleTaskDialog dialog = new SimpleTaskDialog()
				{
					DataContext = data
				};

				wnd.HostDialog(dialog);

				if (data.Result == SimpleTaskResult.Yes)
				{
					callback?.Invoke();
				}
			}));
		}
	}
}
