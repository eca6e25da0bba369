/*
 * Runs view actions for an ERP table view and opens the entity editor for them. ExecuteActionAsync
 * checks the action and the selection. For new-file actions it asks which files to add. A
 * background task then reads those files, builds an EntityEditModel and can upload the files into
 * one named document field. While that task runs a wait indicator is shown, then an optional
 * dialog action runs, and OpenEntityEditDialogAsync shows the model either embedded in the current
 * window or in a separately hosted window. XML and IMAP imports run on a worker thread and then
 * reload the data source.
 */
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.IMAP_Import;
using MelnoTec.DMS.ClientPlugin.ERP.Mail;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.DMS.PAC;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.Reporting;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Views;
using DevExpress.Office.Utils;
using DevExpress.Spreadsheet;
using DevExpress.Spreadsheet.Model;
using DevExpress.XtraExport.Helpers;
using DevExpress.XtraGrid.Export;
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPivotGrid.Data;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraScheduler;
using Newtonsoft.Json;
using NGettext;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using static MelnoTec.Common.tr;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal partial class TableViewModel : ERPGridModelBase, IToolbarActionContainer, DataExport.IExportModel, IPrefilterModelParent
	{
		/// <summary>
		/// When a current window exists, one EmbeddedEntityEditDialog is created on first use, kept
		/// in m_editDialog and reused by later calls. Otherwise a new EntityEditDialog window is
		/// hosted for each call. The optional shown callback fires once the editor content has
		/// loaded.
		/// </summary>
		public async Task OpenEntityEditDialogAsync(EntityEditModel model, Action shown = null)
		{
			// Wrapping the callback in one handler instance lets the same reference be attached
			// now and detached after the dialog closes; it is null when no callback is given.
			RoutedEventHandler loadedHandler = ((shown == null) ? null : new RoutedEventHandler((sender, e) => shown()));
			if (base.HelperService.CurrentWindow != null)
			{
				if (m_editDialog == null)
				{
					m_editDialog = new EmbeddedEntityEditDialog();
					// Subscribed only when the shared dialog is created, so repeated calls do not
					// stack Shown handlers.
					m_editDialog.Shown += EditDialogShown;
				}
				try
				{
					// If assigning the owner throws InvalidOperationException, the error is only
					// logged and nothing is shown.
					m_editDialog.Owner = base.HelperService.CurrentWindow;
				}
				catch (InvalidOperationException ex)
				{
					Logging.WriteDebug(ex.Message);
					return;
				}
				m_editDialog.DataContext = model;
				try
				{
					// A layout failure shows a message and ends the call before the dialog
					// appears.
					model?.InitLayoutCtrl();
				}
				catch (Exception exception)
				{
					Logging.WriteException(exception);
					base.HelperService.ShowMessage(tr._("An error has occurred while saving. Please contact administrator."), tr._("Support Request"), MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}
				if (loadedHandler != null)
				{
					// The reused dialog's edit control can already be loaded from an earlier call,
					// so the callback is queued on the dispatcher instead of waiting for Loaded.
					if (m_editDialog.editCtrl.IsLoaded)
					{
						base.HelperService.ThreadDispatcher.BeginInvoke(shown);
					}
					else
					{
						m_editDialog.editCtrl.Loaded += loadedHandler;
					}
				}
				model.InitPreviewController(base.HelperService);
				model.EmbeddedDialog = m_editDialog;
				// The decorator found here is handed to ShowDialog as the surface the embedded
				// dialog is shown over.
				var adornerDecorator = base.HelperService.GetParentOfType<AdornerDecorator>();
				// Starting from the nearest decorator tagged "normal", this walks up through
				// consecutive "normal"-tagged ancestors. It stops at the first ancestor with
				// another tag, and the dialog is shown over that ancestor; at the top it stays on
				// the outermost decorator of the run.
				if (adornerDecorator != null && adornerDecorator.Tag?.ToString() == "normal")
				{
					while (true)
					{
						AdornerDecorator parentOfType = adornerDecorator.GetParentOfType<AdornerDecorator>();
						if (parentOfType == null)
						{
							break;
						}
						adornerDecorator = parentOfType;
						string text = adornerDecorator.Tag?.ToString();
						if (text != "normal")
						{
							break;
						}
					}
				}
				await m_editDialog.ShowDialog(MelnoTec.SME.GUI.Views.AppWindow.GetParentWindow(base.HelperService), adornerDecorator);
				// Clearing DataContext and detaching the handler keep the shared dialog from
				// holding this model or calling this callback on later uses.
				m_editDialog.DataContext = null;
				if (loadedHandler != null)
				{
					m_editDialog.editCtrl.Loaded -= loadedHandler;
				}
				return;
			}
			// Without a current window, the preview controller is parented to the new dialog
			// window itself.
			EntityEditDialog entityEditDialog = new EntityEditDialog(base.HelperService, model);
			entityEditDialog.SourceInitialized += WPFExtensions.WindowSourceInitialized;
			model.InitPreviewController(new WpfParentWindow(entityEditDialog, false));
			if (loadedHandler != null)
			{
				entityEditDialog.Loaded += loadedHandler;
			}
			base.HelperService.HostDialog(entityEditDialog);
			// After HostDialog returns, DataContext is cleared and the Loaded handler detached.
			entityEditDialog.DataContext = null;
			if (loadedHandler != null)
			{
				entityEditDialog.Loaded -= loadedHandler;
			}
		}

		/// <summary>
		/// Dashboard views whose selected entities all have __Id above zero open links instead of
		/// editing. For example, ids 5 and 0 fall through to the normal path, and any null entity
		/// aborts with an error.
		/// </summary>
		private async Task ExecuteActionAsync(ERPViewAction action, ERPViewEntity[] selectedEntities, string fileName, Func<EntityEditModel, Task, MelnoTec.Common.WPF.Models.WaitWindowStatus, bool> modelCreated, bool autoOpenEditCtrl)
		{
			Helper.ResetTimers(queueMessages: true);
			Helper.Checkpoint($"{DisplayName}:{View.Name}:ExecuteActionAsync:{action?.DisplayName}:{action?.ActionName}:Action:TASK", "TableViewModel.cs", 1360);
			action = GetActiveViewAction(action);
			if (!CanEditDialog(action, selectedEntities))
			{
				return;
			}
			if (IsDashboardView && selectedEntities.All((ERPViewEntity i) => i != null && i.__Id > 0))
			{
				OpenLink(selectedEntities);
				return;
			}
			if (selectedEntities.Any((ERPViewEntity x) => x == null))
			{
				PrintError(_("The view contains columns which are not defined in the ERP Editor configuration. The referenced entity could not be retrieved."));
				return;
			}
			List<string> paths = new List<string>();
			string selectedFilePath = null;
			bool showDialog;
			// For NewFile with autoOpenEditCtrl, the user picks files, and cancelling or picking
			// none ends the action. Without autoOpenEditCtrl no files are queried, paths stays
			// empty and the editor is always shown. Other action types follow action.ShowDialog.
			if (action.ActionType == ERPActionType.NewFile)
			{
				if (autoOpenEditCtrl)
				{
					try
					{
						if (!ViewActionHelper.QueryFilesToAdd(action, View, Addon, Dispatcher, base.HelperService.CurrentWindow, paths, out showDialog, out selectedFilePath) || !paths.Any())
						{
							return;
						}
					}
					catch (Exception exception)
					{
						LogAndPrintException(exception);
						return;
					}
				}
				else
				{
					showDialog = true;
				}
			}
			else
			{
				showDialog = action.ShowDialog;
			}
			// InEdit stays true until the outer finally block resets it.
			InEdit = true;
			// tcs can be completed when the editor content loads or in the finally block;
			// TrySetResult makes whichever comes second a no-op.
			TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
			ERPLockDictionary locks = new ERPLockDictionary(Addon);
			EntityEditModel model = null;
			try
			{
				MelnoTec.Common.WPF.Models.WaitWindowStatus status = new MelnoTec.Common.WPF.Models.WaitWindowStatus
				{
					WaitMessage = _("Performing Import...")
				};
				bool canEditDialog = true;
				Stopwatch timer = new Stopwatch();
				timer.Start();
				// File reading and model construction run off the UI thread; model is assigned
				// inside this task and read only after it has finished.
				Task writeData = Task.Run(delegate
				{
					List<string> list = new List<string>();
					foreach (string path in paths)
					{
						using FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						// A single Read call is assumed to fill the buffer; only the bytes
						// actually read (bytesRead) are encoded.
						byte[] array = new byte[fileStream.Length];
						int bytesRead = fileStream.Read(array, 0, (int)fileStream.Length);
						list.Add(Convert.ToBase64String(array, 0, bytesRead));
					}
					// With a named document field, every file is uploaded into that field of a
					// single model. Without one, only the action's model is built (no file goes into it).
					if (!string.IsNullOrEmpty(selectedFilePath))
					{
						if (action.ActionType == ERPActionType.NewFile)
						{
							model = GetModel(action, selectedEntities, locks);
						}
						EntityDocumentPropertymodel firstEntityPropertyByID = model.FieldList.FirstOrDefault((EntityPropertyModelBase x) => x.FieldName == selectedFilePath) as EntityDocumentPropertymodel;
						if (firstEntityPropertyByID != null)
						{
							// list was filled in the same order as paths, so list[i] holds the
							// content of paths[i].
							for (int i = 0; i < list.Count; i++)
							{
								byte[] buffer = Convert.FromBase64String(list[i]);
								using MemoryStream stream = new MemoryStream(buffer);
								firstEntityPropertyByID.UploadFileInternal(paths[i], stream, true);
							}
						}
					}
					else
					{
						model = GetModel(action, selectedEntities, locks);
					}
				});
				DevExpress.Xpf.Core.LoadingDecorator loadingDecorator = ((IHelperService)base.HelperService)?.GetLoadingDecorator();
				// With showDialog, a loading decorator and a current window, the wait indicator is
				// a decorator overlay and the task is awaited. Otherwise WaitWindow.Show is given
				// the task.
				if (showDialog && loadingDecorator != null && base.HelperService.CurrentWindow != null)
				{
					try
					{
						AllowWaitIndicator = false;
						MelnoTec.Common.WPF.WaitWindow.ShowDecorator(loadingDecorator, status);
						await writeData;
						timer.Stop();
						Logging.WriteInfo($"ExecuteActionAsync writeData {timer.ElapsedMilliseconds}");
						// A null model leaves nothing to edit; returning here still runs both
						// finally blocks, which hide the decorator and dispose the locks.
						if (model == null)
						{
							return;
						}
						if (HasDialogAction(action))
						{
							timer.Reset();
							timer.Start();
							// A dialog action that returns false cancels the action before the
							// editor opens.
							bool executed = ExecuteDialogAction(model, action);
							timer.Stop();
							if (!executed)
							{
								return;
							}
							Logging.WriteInfo($"ExecuteActionAsync dialogAction {timer.ElapsedMilliseconds}");
						}
						if (canEditDialog)
						{
							timer.Reset();
							timer.Start();
							// The callback completes tcs with null as soon as the editor is shown.
							await OpenEntityEditDialogAsync(model, delegate
							{
								if (!tcs.Task.IsCompleted)
								{
									tcs.TrySetResult(null);
								}
							});
						}
					}
					finally
					{
						// The decorator is hidden and AllowWaitIndicator restored even when an
						// exception propagates.
						MelnoTec.Common.WPF.WaitWindow.HideDecorator(loadingDecorator, status);
						AllowWaitIndicator = true;
					}
				}
				else
				{
					MelnoTec.Common.WPF.WaitWindow.Show(status, writeData, base.HelperService);
					// The model is read after WaitWindow.Show has been handed writeData.
					if (model == null)
					{
						return;
					}
					if (HasDialogAction(action) && !ExecuteDialogAction(model, action))
					{
						return;
					}
					if (showDialog && canEditDialog)
					{
						await OpenEntityEditDialogAsync(model, null);
					}
				}
			}
			catch (Exception exception2)
			{
				// Any failure is logged and shown, and the grid data is reloaded.
				LogAndPrintException(exception2);
				ReloadDataSource();
			}
			finally
			{
				try
				{
					// Disposal errors are logged so that InEdit, tcs and the locks are still
					// handled.
					model?.Dispose();
				}
				catch (Exception exception3)
				{
					Logging.WriteException(exception3);
				}
				InEdit = false;
				if (tcs != null)
				{
					// Example: with exactly one entity, tcs gets that entity's Id; with none or
					// several, it gets null.
					if (model?.Entities?.Length == 1)
					{
						tcs.TrySetResult(model.Entities.FirstOrDefault()?.Id);
					}
					else
					{
						tcs.TrySetResult(null);
					}
				}
				// The locks are released last, after the model has been disposed.
				locks?.Dispose();
			}
		}

		private async Task ExecuteXmlImportAsync(ERPViewAction action, params ERPViewEntity[] selectedEntities)
		{
			// Awaiting this completes only after both the import and the reload have run on the
			// worker thread.
			await Task.Run(delegate
			{
				FileImportHelper.DoXmlImport(this, action);
				ReloadDataSource();
			});
		}

		internal async Task DoImapImport(ImapImportConfiguration ImapImportConfiguration)
		{
			await Task.Run(delegate
			{
				// The import receives the view info, the view reference and the view's default
				// create and edit entity references.
				ImapImportConfiguration.Import(HelperService, Addon, View.Info, ViewActions.ViewRef, ViewActionHelper.GetDefaultCreateEntityRef(ViewActions, Addon).Value, ViewActionHelper.GetDefaultEditEntityRef(ViewActions, Addon).Value);
				ReloadDataSource();
			});
		}
	}
}
