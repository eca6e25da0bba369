/*
 * Uploads local files and directories, given as UploadFile entries, into a destination item on the
 * server, always through a background job, since DoCopy does nothing and returns 0. DoLocalCopy
 * first walks the local disk with AddChilds to total files, folders and bytes. It shows access
 * errors in a message box and returns -1. It then starts a job whose CopyFSRecursive pass copies
 * each entry and records the ids it creates. JobHalt answers a file-exists halt from that job by
 * asking the user on the UI thread and turning the answer into a command for the job; other halts
 * go to the base class.
 */
using static TorroNix.BgJobs;
using MelnoTec.Common;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI.Progress;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TorroNix
{
    /// <summary>
    /// Copy From FileSystem to DMS
    /// </summary>
    class CopyBgFSProgress : CopyBgProgress<UploadFile>
    {
        /// <summary>
        /// The extension handed to CopyFSRecursive for the upload.
        /// </summary>
        IFSExtension m_extension;
        /// <summary>
        /// Passed to the recursion's AutoOCR setting for every upload started here.
        /// </summary>
        bool m_AutoOCR;

        public CopyBgFSProgress(IProgressParentWindow pwin, SystemItems.BaseItem destination,
            SystemConnection from, IEnumerable<UploadFile> copyItems, IFSExtension extension,bool tmpUpload = false, bool autoOcr = false)
            : base(pwin, destination, from, copyItems, false, tmpUpload)
        {
            m_extension = extension;
            m_AutoOCR = autoOcr;
        }
        protected override int DoCopy()
        {
            // Uploads happen only through DoLocalCopy, so this returns 0 without contacting the
            // server.
            return 0;
        }

        private void AddChilds(UploadFile file, ref int numFiles, ref int numFolders, ref long size)
        {
            if (file.UploadType == UploadType.Directory)
            {
                // Counts every subdirectory at any depth plus one for the directory itself: a
                // directory with two nested subfolders and five files anywhere adds 3 folders and
                // 5 files.
                numFolders += Directory.GetDirectories(file.FullPath, "*.*", SearchOption.AllDirectories).Length + 1;
                foreach (var s in Directory.GetFiles(file.FullPath, "*.*", SearchOption.AllDirectories))
                {
                    var fileInfo = new FileInfo(s);
                    numFiles++;
                    // Directory sizes are read from disk here, while a single file's size comes
                    // from UploadFile.Size.
                    size += fileInfo.Length;
                }
            }
            else if (file.UploadType == UploadType.File)
            {
                numFiles++;
                size += file.Size;
            }
        }

        protected override int DoLocalCopy()
        {
            int numFiles = 0, numFolders = 0;
            long size = 0;
            // The lambda captures numFiles, numFolders and size, so it sees the totals AddChilds
            // fills in below even though it is defined first.
            Func<MelnoTec.DMS.Connection.BackgroundJob, Dictionary<string, string>> work = job =>
            {
                string destinationPath = string.Empty;
                if (m_destination is SystemItems.FolderItem)
                {
                    var destFolder = (SystemItems.FolderItem)m_destination;
                    if (!destFolder.HasInfo)
                        destFolder.UpdateInfo(false);
                    destinationPath = destFolder.DataInfo.Path;

                }
                else if (m_destination is SystemItems.ServerItem)
                {
                    destinationPath = TreeUtil.ROOTPAGE;
                }
                else if (m_destination is SystemItems.PACItem)
                {
                    destinationPath = TreeUtil.ROOTPAGE;
                }
                var cpr = new CopyFSRecursive(this.ProgressStatus, m_destination, m_extension);
                cpr.Job = job;
                cpr.AutoOCR = m_AutoOCR;
                cpr.DestinationPath = destinationPath;
                cpr.TotalFiles = numFiles;
                cpr.TotalFolders = numFolders;
                cpr.TotalSize = size;
                cpr.TmpUpload = this.TmpUpload;
                var cred = m_destination.Connection.GetCredentials(m_destination.Id);

                // No need to check Destination Override in Folder Object. 
                // GetCredentials resolves the check
                if (!cred.Contains(Credential.CreateEntry))
                    throw new Exception(Resources.GUI.NO_CREATE_CREDENTIAL);
                cpr.CredentialCache[m_destination.Id] = cred;

                foreach (var cp in m_copyItems)
                {
                    // Cleared before each entry so an id set by the previous entry is not added to
                    // NewItems or TmpItems again.
                    cpr.ParentNewID = null;

                    if (cp.UploadType == UploadType.File)
                    {
                        cpr.SourcePath = cp.Path;
                        bool isNew;
                        // Each file carries its own options, unlike the database copy, which uses
                        // one set for all items.
                        cpr.CopyFile(m_destination, cp, out isNew, cp.Options);

                        // A temporary upload records the id of a document it created (isNew is
                        // CopyFile's fileUpdated: false) against the destination; a skipped file
                        // has no id and is not recorded.
                        if (TmpUpload && !isNew && cpr.ParentNewID != null)
                            TmpItems.Add(cpr.ParentNewID, m_destination.Id);
                    }
                    else if (cp.UploadType == UploadType.Directory)
                    {
                        cpr.SourcePath = cp.Path;
                        cpr.Parent = cp;
                        cpr.Run();
                    }
                    if (!String.IsNullOrEmpty(cpr.ParentNewID))
                    {
                        // A directory entry records whatever ParentNewID the recursion left after
                        // Run; an empty or null id is skipped.
                        NewItems.Add(cpr.ParentNewID);
                    }
                    if (job.Cancel)
                        return null;
                }
                return new Dictionary<string, string>();
            };

            try
            {
                // Counting runs on the calling thread before the job starts, so an unreadable
                // directory stops the whole copy before anything is uploaded.
                foreach (var cp in m_copyItems)
                {
                    AddChilds(cp, ref numFiles, ref numFolders, ref size);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Message.ErrorBox(ParentWindow, ex.Message);
                return (-1);
            }
            catch (TargetInvocationException ex)
            {
                Message.ErrorBox(ParentWindow, ex.Message);
                return (-1);
            }
           
            m_bgJob = new MelnoTec.DMS.Connection.BackgroundJob();
            try
            {
                // The job receives m_bgJob as its argument; work is wrapped in a new delegate of
                // the same type before being handed to Start.
                m_bgJob.Start("CopyBgProgress", new Func<MelnoTec.DMS.Connection.BackgroundJob, Dictionary<string, string>>(job => { return work(job); }), new object[] { m_bgJob });
            }
            catch (UnauthorizedAccessException ex)
            {
                Message.ErrorBox(ParentWindow, ex.Message);
                return (-1);
            }
            return m_bgJob.Id;
        }

        /// <summary>
        /// Handles the Halt Copy case, shows a SimpleTask Dialog to ask the user to abort the complete copy otherwise upload for this document
        /// is restarted. From there the Backgroundjob always restarts on the WREASON_FILE_EXIST flag and ignore (with a check box) is used to decide
        /// abort or continue (so do not retry)
        /// </summary>
        protected override bool JobHalt(Dictionary<string, string> args, DMSException rex, out Dictionary<string, string> ret)
        {
            // Each argument is formatted as a key-value line; the dialog's detail view is built
            // separately by GenHTML from the same args.
            var strings = new List<string>();
            foreach (var s in args)
            {
                strings.Add(s.Key +": " + s.Value + @"\n");
            }
            ret = null;
            // Only a halt whose reason is the file-exists value is handled here; every other halt
            // falls through to the base class.
            if (args.ContainsKey(DMSConstants.REASON) && args[DMSConstants.REASON] == DMSConstants.WREASON_FILE_EXISTS)
            {
                SimpleTaskResult result = SimpleTaskResult.None;
                bool dontRetry = false;
                // show the dialog first to the user
                Action act = new Action(() => {
                var model = new SimpleTaskDialogModel(tr.@_("Das Dokument existiert bereits"));
                model.AddControl(new SimpleTaskLabel() { Text = tr.@_("Wie möchten Sie fortfahren"), Description = tr.@_("Um das Kopieren abzubrechen, wählen Sie Beenden, um den Upload für dieses Dokument fortzusetzen Weitermachen") });
                model.AddControl(new Models.SimpleTaskInfoButton() { Text = tr.@_("Details"), Description = tr.@_("Zeigt Informationen zum Dokument an."), Infos = GenHTML(null, args), Result = SimpleTaskResult.Info });
                model.AddControl(new SimpleTaskButton() { Text = tr.@_("Beenden"), Description = tr.@_("Abbruch des Kopiervorgangs"), Result = SimpleTaskResult.Kill });
                model.CheckBoxText = tr.@_("Dieses Dokument nicht wiederholen");
                model.CheckBoxVisible = true;
                // The do-not-retry box starts ticked, so unless the user clears it, the answer to
                // this halt carries the don't-retry flag.
                model.CheckBoxChecked = true;
                var dialog = new MelnoTec.Common.WPF.SimpleTaskDialog() { DataContext = model };
                ParentWindow.HostDialog(dialog);
                result = model.Result;
                dontRetry = model.CheckBoxChecked;
                });
                // The dialog must be built and shown on the window's thread; result and dontRetry
                // are captured locals read after the invoke.
                if (ParentWindow.InvokeRequired)
                {
                    ParentWindow.Invoke(act);
                }
                else
                {
                    act.Invoke();
                }

                // Beenden, like no result at all, leaves ret null and returns false, so the copy
                // job is cancelled.
                if (result == SimpleTaskResult.None || result == SimpleTaskResult.Kill)
                    return false;
                // From here the method returns true with a command, so the job continues rather
                // than being cancelled.
                ret = new Dictionary<string, string>();
                // Info restarts the job; any other choice (closing the window gives Cancel) sends
                // the keep-counter command.
                if (result == SimpleTaskResult.Info)
                    ret[DMSConstants.COMMAND] = DMSConstants.CMD_RESTART;
                else
                    ret[DMSConstants.COMMAND] = DMSConstants.CMD_KEEPCOUNTER;

                // add the dontRetry flag only when user was asked
                if (dontRetry)
                    ret[DMSConstants.FLAGS] = DMSConstants.FLAG_DONTRETRY;
                return true;
            }

            // The base class decides every halt that is not a file-exists case, including how ret
            // is set.
            return base.JobHalt(args, rex, out ret);
        }
    }
}
