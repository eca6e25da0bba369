/*
 * Runs an import of a data stream into a target item as a background job on the server, and
 * handles that job's progress, halts and end. StartJob locks the target entry, starts the import
 * through the connection and keeps the job id that comes back. The id-filtered request methods
 * then pass notification, cancel and resume calls for that one job to the connection taken in the
 * constructor. The lock is state shared by all these methods. Each failure path in StartJob
 * releases it through DestroyLock, and so do the finish, cancel, error and exception callbacks. A
 * halt goes on to the user only when its reason is a rejected file; the user then chooses whether
 * indexing continues.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Resources;

using MelnoTec;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common.GUI;
using MelnoTec.SME.GUI.Progress;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Common.Expression;

using Microsoft.Win32;

namespace TorroNix
{
	internal class ImportBgProgress : BgProgressBase, IBgProgressCommunication
	{
		#region Fields

		/// <summary>
		/// Its Id names both the entry that gets locked and the destination of the import.
		/// </summary>
		private TorroNix.SystemItems.BaseItem mTargetItem = null;
		private System.IO.Stream mExportData = null;
		/// <summary>
		/// Passed unchanged to the import call.
		/// </summary>
		private string mPassword = null;

		private SystemConnection mTargetConnection = null;
		/// <summary>
		/// Set by StartJob and held until DestroyLock runs; null while no lock is held.
		/// </summary>
		private EntryLock mTargetLock = null;
		/// <summary>
		/// Stays 0 until StartJob runs, then holds the server's job id, or -1 after a refused or
		/// failed start. The request interface methods compare incoming ids with it.
		/// </summary>
		private int mBackgroundJobId = 0;

		private DateTime mStartTime = DateTime.Now;

		#endregion


		#region Constructor

		public ImportBgProgress(IProgressParentWindow pwin, TorroNix.SystemItems.BaseItem destination, System.IO.Stream data, string password)
			: base(pwin)
		{
			this.mTargetItem = destination;
			this.mExportData = data;
			this.mPassword = password;
			this.mTargetConnection = destination.Connection;
		}

		#endregion


		#region Misc Functions

		/// <summary>
		/// A second call does nothing because the field is cleared after Dispose. Exceptions from
		/// Dispose are dropped, so release never breaks an error path.
		/// </summary>
		private void DestroyLock()
		{
			try
			{
				if (this.mTargetLock != null)
				{
					this.mTargetLock.Dispose();
					this.mTargetLock = null;
				}
			}
			catch { }
		}

		#endregion


		#region Background Job for Import

		/// <summary>
		/// Returns the id of the job the import started; the stream and password go to DMSXImport
		/// as given.
		/// </summary>
		private int DoImport()
		{
			return this.mTargetItem.Connection.DMSXImport(this.mTargetItem.Id, this.mExportData, this.mPassword);
		}

		/// <summary>
		/// Handing back this as comm makes the notification, cancel and resume requests come
		/// through the interface methods below. The return value is the job id, or -1 when the
		/// start failed.
		/// </summary>
		protected override int StartJob(out IBgProgressCommunication comm)
		{
			comm = this;

			try
			{
				if (this.mTargetItem != null)
				{
					// The lock is taken before the import request, so a failure in either step
					// releases it: a refused import below, anything else in the outer handlers.
					this.mTargetLock = this.mTargetItem.Connection.AcquireLock(this.mTargetItem.Id, true);
				}

				try
				{
					this.mBackgroundJobId = this.DoImport();
				}
				catch (System.UnauthorizedAccessException uex)
				{
					// A refused import gives -1 and an error box. The lock is released here
					// because no job was started.
					this.mBackgroundJobId = -1;
					this.DestroyLock();
					Message.ErrorBox(this.ParentWindow, uex.Message);
				}

				return this.mBackgroundJobId;
			}
			catch (DMSSessionLostException)
			{
				// A lost session gives -1 with no message box from this method.
				this.DestroyLock();
				return -1;
			}
			catch (Exception ex)
			{
				// Any other failure, including one thrown by AcquireLock, is reported under number
				// 44 with the message of ex.Unwrap().
				this.DestroyLock();
				Message.Error(this.ParentWindow, 44,
					ex,
					null,
					tr.@_("Unwrapped Exception: '{0}'", ex.Unwrap().Message));
				return -1;
			}
		}

		protected override void JobFinished(Dictionary<string, string> args)
		{
			// All four end callbacks release the lock. Only the server error and the other
			// exception also show a message, under numbers 47 and 48.
			this.DestroyLock();
		}

		protected override void JobCanceled()
		{
			this.DestroyLock();
		}

		protected override void JobError(DMSException rex)
		{
			this.DestroyLock();
			Message.Error(this.ParentWindow, 47,
				rex,
				null,
				tr.@_("Unwrapped Exception: '{0}'", rex.Message));
		}

		protected override void JobException(Exception ex)
		{
			this.DestroyLock();
			Message.Error(this.ParentWindow, 48,
				ex,
				null,
				tr.@_("Unwrapped Exception: '{0}'", ex.Unwrap().Message));
		}

		/// <summary>
		/// Maps the job's current action to the lines shown for progress. The scan steps add a
		/// second line with the scanned file name, which is empty when the job args lack it. Any
		/// other action gives null.
		/// </summary>
		protected override string[] GetProgressLines(string action, Dictionary<string, string> args)
		{
			string filesname = string.Empty;
			if (args.ContainsKey(DMSConstants.JOB_ARG_FILSCANNED))
			{
				filesname = args[DMSConstants.JOB_ARG_FILSCANNED];
			}

			if (action == BackgroundRequestType.DMS_INDEXIMPORT)
				return new string[] { tr._("Importing file...") };
			else if (action == BackgroundRequestType.DMS_IDXPAPER)
				return new string[] { tr._("Importing paper file...") };
			else if (action == BackgroundRequestType.DMS_IMPORT_SCAN_FILE)
				return new string[] { tr._("Transferring scanned file..."), filesname };
			else if (action == BackgroundRequestType.DMS_IMPORT_SCAN_EXTRACT)
				return new string[] { tr._("Extracting file..."), filesname };
			else if (action == BackgroundRequestType.DMS_IMPORT_SCAN_ANALYZE)
				return new string[] { tr._("Analyzing file..."), filesname };
			else if (action == BackgroundRequestType.DMS_IMPORT_SCAN_ADAPT)
				return new string[] { tr._("Adapting index data..."), filesname };
			else if (action == BackgroundRequestType.DMS_IMPORT_SCAN_ADAPT_REJECTED)
				return new string[] { tr._("Adapting index data... (rejected)"), filesname };

			return null;
		}

		#endregion


		#region Background Job Request Interface

		/// <summary>
		/// Only the job this instance started is answered. Other ids get null here, and cancel or
		/// resume for them does nothing.
		/// </summary>
		public Notification[] GetJobNotifications(int id)
		{
			if (id == this.mBackgroundJobId)
				return this.mTargetConnection.GetJobNotifications(id);
			return null;
		}

		public void CancelBackgroundJob(int id)
		{
			if (id == this.mBackgroundJobId)
				this.mTargetConnection.CancelBackgroundJob(id);
		}

		public void ResumeBackgroundJob(int id, Dictionary<string, string> args)
		{
			if (id == this.mBackgroundJobId)
				this.mTargetConnection.ResumeBackgroundJob(id, args);
		}

		#endregion


		#region Halting Background Job

		/// <summary>
		/// Every arg is flattened to "key =&gt; value;" for the error details. A halt with no
		/// reason (error 45), or with a reason other than a rejected file (error 76), returns false
		/// with ret null. Only a rejected file reaches the dialog.
		/// </summary>
		protected override bool JobHalt(Dictionary<string, string> args, DMSException res, out Dictionary<string, string> ret)
		{
			List<string> stringArgs = new List<string>();
			foreach (KeyValuePair<string, string> arg in args)
				stringArgs.Add(arg.Key + " => " + arg.Value + ";");

			ret = null;

			if (!args.ContainsKey(DMSConstants.JOB_ARG_HALTREASON))
			{
				Message.Error(this.ParentWindow, 45,
					null,
					stringArgs,
					tr._("Unexpected job halt: The background process requires your attention"));
				return false;
			}
			else if (args[DMSConstants.JOB_ARG_HALTREASON] != DMSConstants.WARN_FILEREJECTED)
			{
				Message.Error(this.ParentWindow, 76,
					null,
					stringArgs,
					tr._("Unexpected job halt: The background process requires your attention"));
				return false;
			}

			return this.ImportRejectMessageBox(args, out ret);
		}

		/// <summary>
		/// Asks the user whether to go on after a rejected file and turns the answer into the
		/// resume parameters in ret.
		/// </summary>
		private bool ImportRejectMessageBox(Dictionary<string, string> args, out Dictionary<string, string> ret)
		{
			List<string> stringArgs = new List<string>();
			foreach (KeyValuePair<string, string> arg in args)
				stringArgs.Add(arg.Key + " => " + arg.Value + ";");

			ret = null;

			if (args[DMSConstants.JOB_ARG_HALTREASON] != DMSConstants.WARN_FILEREJECTED)
			{
				Message.Error(this.ParentWindow, 76,
					null,
					stringArgs,
					tr._("Unexpected job halt: The background process requires your attention"));
				return false;
			}

			SimpleTaskResult result = SimpleTaskResult.Abort;
			Action showDialog = () =>
			{
				SimpleTaskDialogModel dlgModel = new SimpleTaskDialogModel(tr._("Import Failed"))
				{
					CheckBoxVisible = false
				};

				// The first label names the rejected file if there is one, otherwise the scanned
				// file, otherwise no file.
				string filename = null;
				if (args.ContainsKey(DMSConstants.JOB_ARG_FILREJECTED))
					filename = args[DMSConstants.JOB_ARG_FILREJECTED];

				string scanned = null;
				if (args.ContainsKey(DMSConstants.JOB_ARG_FILSCANNED))
					scanned = args[DMSConstants.JOB_ARG_FILSCANNED];

				if (!string.IsNullOrEmpty(filename))
					dlgModel.AddControl(new SimpleTaskLabel() { Text = tr._("The import has been halted at per user request:"), Description = filename });
				else if (!string.IsNullOrEmpty(scanned))
					dlgModel.AddControl(new SimpleTaskLabel() { Text = tr._("The scan has been halted at per user request:"), Description = scanned });
				else
					dlgModel.AddControl(new SimpleTaskLabel() { Text = tr._("The job has been halted at per user request"), Description = string.Empty });

				dlgModel.AddControl(new SimpleTaskLabel() { Text = string.Empty, Description = tr._("As a result of this, the complete index could not be imported/created/adapted.") });

				// "Stop indexing" returns Abort and "Continue indexing" returns Ignore, and the
				// code below acts on those values.
				dlgModel.AddControl(new SimpleTaskButton() { Text = tr._("Stop indexing"), Description = tr._("Do not continue with indexing"), Result = SimpleTaskResult.Abort });
				dlgModel.AddControl(new SimpleTaskButton() { Text = tr._("Continue indexing"), Description = tr._("Continue with indexing, ignoring the reason why the import has been rejected."), Result = SimpleTaskResult.Ignore });

				SimpleTaskDialog dialog = new SimpleTaskDialog() { DataContext = dlgModel };
				this.ParentWindow.HostDialog(dialog);
				result = dlgModel.Result;
			};

			// The dialog runs on the window's own thread when the caller is on another thread. The
			// checks below read result after this call returns.
			IParentWindow parentWindow = this.ParentWindow;
			if (parentWindow.InvokeRequired)
				parentWindow.Invoke(showDialog);
			else
				showDialog();

			// Abort returns false with ret null. Any other result returns true. Only Ignore adds
			// the continuation parameter, so any other result sends an empty dictionary.
			if (result == SimpleTaskResult.Abort)
				return false;

			ret = new Dictionary<string, string>();
			if (result == SimpleTaskResult.Ignore) // Ignore/Continue
				ret[DMSConstants.JOB_PARAM_CONTINUATION] = DMSConstants.JOB_PAR_CONT_CONTINUE;
			return true;
		}

		#endregion	
	}
}
