/*
 * Runs a folder metadata change as a background job behind a progress dialog, and answers the
 * job's questions through dialogs on the window's thread. StartJob returns this object as the
 * communication channel, then DoChangeMetadataRecursive starts a BackgroundJob. Its worker,
 * JobContainerMetadataChange, first counts the folders under every selected folder and then drives
 * one ChangeFolderMetadataRecursive over each of them. GetJobNotifications, CancelBackgroundJob
 * and ResumeBackgroundJob act only on the id of m_job, so they rely on the job having been
 * started. JobHalt routes each pause request on its "Action" argument to a dialog and builds a
 * reply of an action plus an optional apply-to-all flag. GetProgressLines turns the worker's
 * progress notifications into one or two lines of text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using TorroNix.SystemItems;

namespace TorroNix
{
    /// <summary>
    /// Drives the progress dialog and also serves as the channel to the job it starts, which it
    /// keeps in m_job.
    /// </summary>
    class ChangeFolderMetadataBgProgress : BgProgressBase, IBgProgressCommunication
    {
        /// <summary>
        /// Folders the user selected. Each one is both the source of the metadata and the root of
        /// the tree that metadata is copied into.
        /// </summary>
        FolderInfo[] m_fi;
        BackgroundJob m_job;
        SystemConnection m_connection;
        /// <summary>
        /// Set only when the user presses Cancel in a halt dialog. The worker never reads it; it is
        /// only exposed through Canceled.
        /// </summary>
        bool m_canceled;

        public ChangeFolderMetadataBgProgress(IProgressParentWindow pwin, FolderInfo[] fi, SystemConnection connection)
            : base(pwin)
        {
            m_fi = fi;
            m_connection = connection;
            SetCancel(false);
        }

        public bool Canceled
        {
            get { return m_canceled; }
        }

        private void SetCancel(bool canc)
        {
            m_canceled = canc;
        }

        /// <summary>
        /// Returns the new job id, or -1 when starting throws. A lost session gives -1 without a
        /// message, while any other exception is reported first.
        /// </summary>
        protected override int StartJob(out IBgProgressCommunication comm)
        {
            // must assing before possible first call by dmstask
            comm = null;
            try
            {
                comm = this;
                return this.DoChangeMetadataRecursive();
            }
            catch (DMSSessionLostException)
            {
                return -1;
            }
            catch (Exception ex)
            {
                Message.Error(this.ParentWindow, 44, ex, null, tr._("Error: {0}", ex.Unwrap().Message));
                return -1;
            }
        }

        protected override void JobFinished(Dictionary<string, string> args)
        {
            // No need for something here
        }

        /// <summary>
        /// Returning true hands ret back as the user's answer. Returning false leaves ret null,
        /// either because the request is malformed or because the user cancelled.
        /// </summary>
        protected override bool JobHalt(System.Collections.Generic.Dictionary<string, string> args, MelnoTec.DMS.Connection.DMSException res, out System.Collections.Generic.Dictionary<string, string> ret)
        {
            List<string> nvp = new List<string>(); // list of name=value pairs as debug helper for message
            foreach (KeyValuePair<string, string> pair in args)
                nvp.Add(pair.Key + "=\"" + pair.Value + "\"");

            ret = null;

            // A request without an Action key cannot be routed, so its name=value list goes into
            // the error details.
            if (!args.ContainsKey("Action"))
            {
                Message.Error(this.ParentWindow, 45, null, nvp, tr._("A job going to be halted for unknown reason!"));
                return false;
            }

            // The changed and conflict requests share one dialog because both accept Retry or
            // Skip. Only the deleted request accepts Ignore.
            if (args["Action"] == NotifyJobEvent.RecursiveContainerChanged || args["Action"] == NotifyJobEvent.RecursiveContainerConflict)
                return this.JobHaltContainerChanged(args, out ret);
            else if (args["Action"] == NotifyJobEvent.RecursiveContainerDeleted)
                return this.JobHaltContainerDeleted(args, out ret);

            // An unknown Action value gets a different message id than a missing key, so the two
            // cases can be told apart.
            Message.Error(this.ParentWindow, 76, null, nvp, tr._("A job going to be halted for unknown reason!"));
            return false;
        }

        /// <summary>
        /// Answers the worker's prompt about a change that would drop fields or the filename regex
        /// from a folder. The reply action is Ignore (apply the new metadata anyway) or Skip. The
        /// worker accepts only these two values and throws on anything else.
        /// </summary>
        private bool JobHaltContainerDeleted(Dictionary<string, string> args, out Dictionary<string, string> ret)
        {
            List<string> nvp = new List<string>(); // list of name=value pairs as debug helper for message
            foreach (KeyValuePair<string, string> pair in args)
                nvp.Add(pair.Key + "=\"" + pair.Value + "\"");

            ret = null;

            if (!args.ContainsKey("Name"))
            {
                Message.Error(this.ParentWindow, 77, null, nvp, tr._("A job going to be halted for unknown reason!"));
                return false;
            }

            // Both values are written inside the dispatch delegate. Invoke blocks until the dialog
            // closes, so they are final before they are read below.
            SimpleTaskResult dialogResult = SimpleTaskResult.Cancel;
            bool checkBoxChecked = false;
            Action dispatch = () =>
            {
                SimpleTaskDialogModel dialogModel = new SimpleTaskDialogModel(tr._("Question"));
                dialogModel.CheckBoxText = tr._("Apply setting for all further containers");
                dialogModel.CheckBoxVisible = true;

                string folderPath = string.Empty;
                if (args.ContainsKey("FolderPath"))
                {
                    folderPath = args["FolderPath"];
                    // Adds a trailing separator so that path and Name join into one string. For
                    // example, FolderPath "Root" and Name "Sub" become "Root" +
                    // DokuConstants.Slash + "Sub".
                    if (!folderPath.EndsWith(DokuConstants.Slash)) folderPath += DokuConstants.Slash;
                }

                dialogModel.AddControl(new SimpleTaskLabel { Text = tr._("Metadata of folder '{0}' changed by another user or process", folderPath + args["Name"]), Description = tr._("Would you want to ignore the metadata changes and process this folder or skip the folder?") });
                dialogModel.AddControl(new SimpleTaskButton { Text = tr._("Ignore"), Description = tr._("Ignore the change and Apply the modified metadata setting nevertheless."), Result = SimpleTaskResult.OK });
                dialogModel.AddControl(new SimpleTaskButton { Text = tr._("Skip this folder"), Description = tr._("Don't change metadata of this folder and continue with next folder."), Result = SimpleTaskResult.Ignore });

                SimpleTaskDialog dialog = new SimpleTaskDialog() { DataContext = dialogModel };
                this.ParentWindow.HostDialog(dialog);
                dialogResult = dialogModel.Result;
                checkBoxChecked = dialogModel.CheckBoxChecked;
            };
            // The dialog is always built and hosted on the parent window's thread, through Invoke
            // when the caller is on another thread.
            if (this.ParentWindow.InvokeRequired)
                this.ParentWindow.Invoke(dispatch);
            else
                dispatch();

            // Cancel stops the whole job instead of answering the request, so ret stays null.
            if (dialogResult == SimpleTaskResult.Cancel)
            {
                this.SetCancel(true);
                return false; // Job is canceled!
            }

            ret = new Dictionary<string, string>();
            // The OK button is the Ignore choice. Any other result that is not Cancel, including
            // the Ignore result of the skip button, maps to Skip.
            if (dialogResult == SimpleTaskResult.OK)
                ret[NotifyJobEvent.CondArgAction] = NotifyJobEvent.ActionIgnore;
            else
                ret[NotifyJobEvent.CondArgAction] = NotifyJobEvent.ActionSkip;
            // With this flag the worker remembers the answer for later folders instead of asking
            // again.
            if (checkBoxChecked)
            {
                ret[NotifyJobEvent.CondArgApplyToAll] = NotifyJobEvent.RecursiveXXXApplyToAllValue;
            }
            return true;
        }

        /// <summary>
        /// Answers a worker prompt about a folder that failed to lock, load or save (a conflict,
        /// with the error text in Message) or that lacks rights (changed). The reply is Retry,
        /// which tries the same folder again, or Skip.
        /// </summary>
        private bool JobHaltContainerChanged(Dictionary<string, string> args, out Dictionary<string, string> ret)
        {
            // A conflict gets the "changed by another user" label, and a plain changed request
            // gets "changed during job".
            bool isItemConflict = args["Action"] == NotifyJobEvent.RecursiveContainerConflict;
            List<string> nvp = new List<string>(); // list of name=value pairs as debug helper for message
            foreach (KeyValuePair<string, string> pair in args)
                nvp.Add(pair.Key + "=\"" + pair.Value + "\"");

            ret = null;

            if (!args.ContainsKey("Name"))
            {
                Message.Error(this.ParentWindow, 77, null, nvp, tr._("A job going to be halted for unknown reason!"));
                return false;
            }

            SimpleTaskResult dialogResult = SimpleTaskResult.Cancel;
            bool checkBoxChecked = false;
            Action dispatch = () =>
            {
                SimpleTaskDialogModel dialogModel = new SimpleTaskDialogModel(tr._("Question"));
                dialogModel.CheckBoxText = tr._("Apply setting for all further containers");
                dialogModel.CheckBoxVisible = true;

                string folderPath = string.Empty;
                if (args.ContainsKey("FolderPath"))
                {
                    folderPath = args["FolderPath"];
                    if (!folderPath.EndsWith(DokuConstants.Slash)) folderPath += DokuConstants.Slash;
                }
                string message = string.Empty;
                if (args.ContainsKey("Message"))
                    message = args["Message"];
                // The worker's error text, when present, is shown in front of the fixed question.
                if (string.IsNullOrEmpty(message)) message = tr._("Would you want to ignore the metadata changes and process this folder or skip the folder?");
                else message += " " + tr._("Would you want to ignore the metadata changes and process this folder or skip the folder?");

                string labelText;
                if (isItemConflict)
                    labelText = tr._("Metadata of folder '{0}' changed by another user or process", folderPath + args["Name"]);
                else
                    labelText = tr._("Folder '{0}' changed during job.", folderPath + args["Name"]);

                dialogModel.AddControl(new SimpleTaskLabel { Text = labelText, Description = message });
                dialogModel.AddControl(new SimpleTaskButton { Text = tr._("Process this folder"), Description = tr._("Apply metadata of this folder even if it was changed."), Result = SimpleTaskResult.Retry });
                dialogModel.AddControl(new SimpleTaskButton { Text = tr._("Skip this folder"), Description = tr._("Don't change metadata of this folder and continue with next folder."), Result = SimpleTaskResult.Ignore });

                SimpleTaskDialog dialog = new SimpleTaskDialog() { DataContext = dialogModel };
                this.ParentWindow.HostDialog(dialog);
                dialogResult = dialogModel.Result;
                checkBoxChecked = dialogModel.CheckBoxChecked;
            };
            if (this.ParentWindow.InvokeRequired)
                this.ParentWindow.Invoke(dispatch);
            else
                dispatch();

            if (dialogResult == SimpleTaskResult.Cancel)
            {
                SetCancel(true);
                return false; // Job is canceled!
            }
            ret = new Dictionary<string, string>();
            if (dialogResult == SimpleTaskResult.Retry)
                ret[NotifyJobEvent.CondArgAction] = NotifyJobEvent.ActionRetry;
            else
                ret[NotifyJobEvent.CondArgAction] = NotifyJobEvent.ActionSkip;
            // The worker honours apply-to-all only together with Skip. After that it skips all
            // later conflicts silently, while Retry with the flag has no lasting effect.
            if (checkBoxChecked)
            {
                ret[NotifyJobEvent.CondArgApplyToAll] = NotifyJobEvent.RecursiveXXXApplyToAllValue;
            }
            return true;
        }

        protected override void JobCanceled()
        {
            // No need for something here
        }

        /// <summary>
        /// Job-level failures are only reported. Server errors and other exceptions use distinct
        /// message ids.
        /// </summary>
        protected override void JobError(DMSException rex)
        {
            Message.Error(this.ParentWindow, 47, rex, null, tr._("Error: {0}", rex.Unwrap().Message));
        }

        protected override void JobException(Exception ex)
        {
            Message.Error(this.ParentWindow, 48, ex, null, tr._("Error: {0}", ex.Unwrap().Message));
        }

        // Progress dialog will get notifications
        protected override string[] GetProgressLines(string action, Dictionary<string, string> args)
        {
            // Returns null for any action it does not render. The RecursiveContainerChanged branch
            // reads the arguments published by the walker's JobNotifyContainer.
            if (action == NotifyJobEvent.Fts)
            {
                return new[] { tr._("Full text search indexing is updating...") };
            }
            else if (action == NotifyJobEvent.RecursiveContainerChanged)
            {
                // Major version 6 and higher gets two lines, a counter and the current folder.
                // Older systems get only the folder.
                if (Environment.OSVersion.Version.Major >= 6) // Jobs in Vista als Nachricht für DMSX.Progress anzeigen
                {
                    string[] ret = new string[2];

                    // A missing or non-numeric count falls back to 0 instead of breaking the
                    // progress update.
                    int tot = 0, cnt = 0;
                    try { tot += int.Parse(args[NotifyJobEvent.CondArgTotalFolders]); }
                    catch { }
                    try { cnt += int.Parse(args[NotifyJobEvent.CondArgNumFolders]); }
                    catch { }

                    try
                    {
                        // The placeholders are swapped relative to the argument order, so tot=10
                        // and cnt=3 read "Container 3 of 10".
                        ret[0] = tr._("Container {1} of {0}", tot, cnt);
                    }
                    catch { }

                    string sbjob = string.Empty;
                    if (args.ContainsKey(NotifyJobEvent.CondArgCurrentFolder))
                        sbjob = args[NotifyJobEvent.CondArgCurrentFolder];

                    ret[1] = sbjob;
                    return ret;
                }
                else // Jobs in XP unter der Anzeige Suche anzeigen
                {
                    string[] ret = new string[1];
                    // If the current folder is missing, the single line stays null.
                    try { ret[0] = args[NotifyJobEvent.CondArgCurrentFolder]; }
                    catch { }
                    return ret;
                }
            }

            return null;
        }

        public int DoChangeMetadataRecursive()
        {
            // The job runs JobContainerMetadataChange with the job itself as its argument. The id
            // returned is the one the three id-checked methods below compare against.
            Func<BackgroundJob, Dictionary<string, string>> func = JobContainerMetadataChange;

            m_job = new BackgroundJob();
            m_job.Start("CountFilesRecursive", func, m_job);
            return m_job.Id;
        }

        /// <summary>
        /// Each of these methods acts only when the id matches m_job. Before
        /// DoChangeMetadataRecursive has set m_job, reading m_job.Id fails.
        /// </summary>
        public MelnoTec.DMS.Connection.Types.Notification[] GetJobNotifications(int id)
        {
            if (id == m_job.Id)
            {
                return m_job.GetNotifications().ToArray();
            }
            return null;
        }

        public void CancelBackgroundJob(int id)
        {
            if (id == m_job.Id)
            {
                m_job.Cancel = true;
            }
        }

        public void ResumeBackgroundJob(int id, System.Collections.Generic.Dictionary<string, string> args)
        {
            if (id == m_job.Id)
            {
                // Forwards the dialog answer to the paused job.
                m_job.Resume(args);
            }
        }

        /// <summary>
        /// Makes two passes over the selected folders. The first only counts, so that the second
        /// can report progress as "n of total". Returns null on cancel or when a selected folder no
        /// longer exists, and an empty dictionary on success.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> JobContainerMetadataChange(BackgroundJob job)
        {
            CountFilesRecursive ccall = new CountFilesRecursive();
            ccall.Job = job;
            //Count recursive
            foreach (FolderInfo fdi in m_fi)
            {
                string fdid = fdi.Id;
                // A selected folder that is missing on the server aborts the entire job, including
                // folders not yet processed.
                FileSystemEntry fse = m_connection.GetEntries(new string[] { fdid }).FirstOrDefault();
                if (fse == null)
                    return null;
                ccall.Parent = m_connection.GetItem(fse.Id);
                ccall.Run();
                // Cancel is checked after each counting run, so cancelling during counting never
                // starts the change pass.
                if (job.Cancel)
                    return null;
            }

            // One walker serves all selected folders. NumFolders, the credential cache and
            // remembered apply-to-all answers therefore carry over from one selected folder to the
            // next.
            ChangeFolderMetadataRecursive f = new ChangeFolderMetadataRecursive();
            f.Job = job;
            f.NumFolders = 0;
            // The count from the first pass becomes the denominator of the progress lines.
            f.TotalFolders = ccall.NumFolders;
            foreach (FolderInfo fdi in m_fi)
            {
                string fdid = fdi.Id;
                BaseItem b = m_connection.GetItem(fdid);
                // A folder's info is loaded if it is absent, and PAC or server items are
                // refreshed, before the walker reads them.
                if (b is FolderItem)
                {
                    FolderItem fdi2 = b as FolderItem;
                    if (!fdi2.HasInfo)
                        fdi2.UpdateInfo(false);
                }
                if ((b is PACItem) || (b is ServerItem))
                {
                    b.Update();
                }
                f.ParentInfo = fdi;
                f.Parent = b;
                f.Connection = m_connection;
                f.Run();
            }

            // Cancel is checked only once, after all selected folders. This loop has no check
            // between folders.
            if (job.Cancel)
                return null;

            return new Dictionary<string, string>(); //Prevent double occurences of jobs with same ID
        }
    }
}
