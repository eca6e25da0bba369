using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using TorroNix.SystemItems;

namespace TorroNix
{
    /// <summary>
    /// Hands the chosen folders' automatic OCR and/or version settings (BgJobs.ChangeFolderConfigFlag)
    /// down to every folder below them, as a background job with progress; a folder that cannot be
    /// changed (locked, no rights) is logged and left as it is.
    /// </summary>
    class ChangeFolderConfigBgProgress : BgProgressBase, IBgProgressCommunication
    {
        private readonly FolderInfo[] m_fi;
        private readonly BgJobs.ChangeFolderConfigFlag m_flag;
        private readonly SystemConnection m_connection;
        private BackgroundJob m_job;

        public ChangeFolderConfigBgProgress(IProgressParentWindow pwin, FolderInfo[] fi, BgJobs.ChangeFolderConfigFlag flag, SystemConnection connection)
            : base(pwin)
        {
            m_fi = fi;
            m_flag = flag;
            m_connection = connection;
        }

        /// <summary>
        /// False until a job has been started.
        /// </summary>
        public bool Canceled => m_job?.Cancel ?? false;

        protected override int StartJob(out IBgProgressCommunication comm)
        {
            comm = this;
            try
            {
                m_job = new BackgroundJob();
                // Work runs inside the job. The job id is returned, or -1 after the error has been
                // shown.
                m_job.Start("ChangeFolderConfig", new Func<BackgroundJob, Dictionary<string, string>>(Work), m_job);
                return m_job.Id;
            }
            catch (Exception ex)
            {
                Message.Error(ParentWindow, 44, ex, null, tr._("Error: {0}", ex.Unwrap().Message));
                return -1;
            }
        }

        protected override void JobError(DMSException rex) => Message.Error(ParentWindow, 47, rex, null, tr._("Error: {0}", rex.Unwrap().Message));

        protected override void JobException(Exception ex) => Message.Error(ParentWindow, 48, ex, null, tr._("Error: {0}", ex.Unwrap().Message));

        protected override string[] GetProgressLines(string action, Dictionary<string, string> args)
            => action == NotifyJobEvent.RecursiveContainerChanged ? new[] { args.TryGetValue(NotifyJobEvent.CondArgCurrentFolder, out var f) ? f : string.Empty } : null;

        /// <summary>
        /// Only this job's id is answered; other ids get null or are ignored.
        /// </summary>
        public Notification[] GetJobNotifications(int id) => id == m_job.Id ? m_job.GetNotifications().ToArray() : null;

        public void CancelBackgroundJob(int id) { if (id == m_job.Id) m_job.Cancel = true; }

        public void ResumeBackgroundJob(int id, Dictionary<string, string> args) { if (id == m_job.Id) m_job.Resume(args); }

        private Dictionary<string, string> Work(BackgroundJob job)
        {
            foreach (var fi in m_fi)
            {
                // Each chosen folder is read again from the connection; one that no longer exists
                // is skipped.
                var walk = new Walk { Job = job, Source = fi, Flag = m_flag, Connection = m_connection, Parent = m_connection.GetItem(fi.Id) };
                if (walk.Parent == null) continue;
                walk.Run();
                // Cancel is checked between the chosen folders; a canceled run returns null
                // instead of an empty result.
                if (job.Cancel) return null;
            }
            return new Dictionary<string, string>();
        }

        private class Walk : RecursiveDBJob
        {
            public FolderInfo Source;
            public BgJobs.ChangeFolderConfigFlag Flag;
            public SystemConnection Connection;

            /// <summary>
            /// Limits the walk to folders.
            /// </summary>
            public Walk() { Types = new[] { typeof(FolderItem) }; }

            public override bool EnterContainer(BaseItem entry)
            {
                // Non-folders are not entered.
                if (!(entry is FolderItem)) return false;
                // The source folder keeps its settings but is entered, so its subfolders are
                // visited.
                if (entry.Id == Source.Id) return true;
                try
                {
                    // The lock covers read, change and write and is released even when one of them
                    // throws.
                    using (Connection.AcquireLock(entry.Id, false))
                    {
                        var fi = Connection.GetFolder(entry.Id);
                        Job.NotifyProgress(0, 0, NotifyJobEvent.RecursiveContainerChanged, new Dictionary<string, string> { [NotifyJobEvent.CondArgCurrentFolder] = fi.Path ?? fi.Name });
                        if (Flag.HasFlag(BgJobs.ChangeFolderConfigFlag.OCR)) fi.AutomaticOCR = Source.AutomaticOCR;
                        if (Flag.HasFlag(BgJobs.ChangeFolderConfigFlag.Version)) { fi.CreateVersionCreate = Source.CreateVersionCreate; fi.CreateVersionCheckin = Source.CreateVersionCheckin; }
                        Connection.ModifyFolder(fi, FileSystemEditOptions.None);
                    }
                }
                catch (Exception ex)
                {
                    // A folder that cannot be changed is only logged. Returning true still
                    // descends into it, so its subfolders are changed.
                    Logging.WriteException(ex);
                }
                return true;
            }
        }
    }
}
