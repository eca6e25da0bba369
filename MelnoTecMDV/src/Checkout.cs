using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.SystemItems;

namespace TorroNix
{
    /// <summary>
    /// A file checked out to a local path under this machine's permanent lock: remembered in the
    /// connection's checkout settings file (section = item id, Globals.CheckoutLocalFileEntry), watched for saves (each
    /// save of the released file is handed to the checkout manager for upload; a file the editor still
    /// holds is retried until it is released) and ended by Stop (lock released, section removed).
    /// </summary>
    internal class Checkout : IDisposable
    {
        private readonly FileSystemWatcher m_Watcher;
        private readonly Timer m_RetryTimer;
        private bool m_Disposed;

        /// <summary>A checkout of this machine found on the server (reload, lock notification).</summary>
        public Checkout(CheckoutConnection parent, string id, BaseItem item)
            : this(parent, id, item, null, (item as FileSystemEntryItem)?.LockInfo?.LockGroup)
        {
        }

        /// <summary>A new checkout of the item into the local file (null: the one the settings file remembers).</summary>
        public Checkout(CheckoutConnection parent, string id, BaseItem item, string localFile, string groupId)
        {
            Parent = parent;
            Id = id;
            Item = item;
            GroupId = string.IsNullOrEmpty(groupId) ? null : groupId;

            var config = new IniConfig(parent.ConfigFileName);
            IsInConfig = config.Sections.HasSection(id);
            if (localFile == null)
            {
                if (IsInConfig && config.Sections[id].HasValue(Globals.CheckoutLocalFileEntry))
                    localFile = config.Sections[id][Globals.CheckoutLocalFileEntry].Value;
            }
            else
            {
                config.Sections[id][Globals.CheckoutLocalFileEntry].Value = localFile;
                config.Save();
                IsInConfig = true;
            }
            LocalFile = localFile;

            if (!string.IsNullOrEmpty(LocalFile) && File.Exists(LocalFile))
            {
                InitialModificationTime = File.GetLastWriteTime(LocalFile);
                LastUpdate = InitialModificationTime;
                m_Watcher = new FileSystemWatcher(Path.GetDirectoryName(LocalFile), Path.GetFileName(LocalFile))
                {
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName,
                };
                m_Watcher.Changed += (s, e) => FileChanged();
                m_Watcher.Renamed += (s, e) => FileChanged();
                m_Watcher.EnableRaisingEvents = true;
                m_RetryTimer = new Timer(_ => FileChanged(), null, Timeout.Infinite, Timeout.Infinite);
            }

            parent.Checkouts[id] = this;
            if (GroupId == null && item != null)
                parent.CheckoutItems.Add(item);
        }

        public CheckoutConnection Parent { get; }

        public string Id { get; }

        public BaseItem Item { get; set; }

        public string ParentId => (Item as FileSystemEntryItem)?.ParentId ?? Item?.Parent?.Id;

        /// <summary>The group (lock group) the checkout belongs to, null for a single file.</summary>
        public string GroupId { get; }

        /// <summary>The local copy (cleared while it is extracted again over the same path).</summary>
        public string LocalFile { get; set; }

        /// <summary>The settings file remembers this checkout.</summary>
        public bool IsInConfig { get; private set; }

        /// <summary>Checked out in this session (so closing its document may end it).</summary>
        public bool FromThisSession { get; set; }

        /// <summary>Left checked out when the connection closes.</summary>
        public bool IgnoreOnDisconnect { get; set; }

        /// <summary>End the checkout once the pending upload is done.</summary>
        public bool StopAfterUpdate { get; set; }

        /// <summary>End the checkout when the editor releases the file without having changed it.</summary>
        public bool StopIfFileNotChanged { get; set; }

        /// <summary>The program the file was opened with.</summary>
        public Process Process { get; set; }

        public DateTime InitialModificationTime { get; private set; }

        /// <summary>Write time of the file as it was last uploaded.</summary>
        public DateTime LastUpdate { get; set; }

        public DateTime LastModificationTime
        {
            get
            {
                try
                {
                    return File.Exists(LocalFile) ? File.GetLastWriteTime(LocalFile) : LastUpdate;
                }
                catch
                {
                    return LastUpdate;
                }
            }
            // the local file's write time (after extracting it again)
            set
            {
                if (File.Exists(LocalFile)) File.SetLastWriteTime(LocalFile, value);
            }
        }

        /// <summary>The local file was saved since its last upload.</summary>
        public bool HasChanges => LastModificationTime > LastUpdate;

        /// <summary>A save was seen while the editor still held the file.</summary>
        public bool WaitsForFileRelease { get; private set; }

        public bool CanStop => !WaitsForFileRelease;

        public event EventHandler CheckoutChanged;

        public event EventHandler CheckoutStopped;

        internal void OnCheckoutStopped() => CheckoutStopped?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// A save of the local file: once the file can be read it goes to the checkout manager for
        /// upload; while the editor holds it the check is repeated every two seconds.
        /// </summary>
        private void FileChanged()
        {
            if (m_Disposed)
                return;
            FileStream stream = null;
            try
            {
                stream = new FileStream(LocalFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (IOException)
            {
                WaitsForFileRelease = true;
                CheckoutChanged?.Invoke(this, EventArgs.Empty);
                m_RetryTimer?.Change(2000, Timeout.Infinite);
                return;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return;
            }

            WaitsForFileRelease = false;
            if (HasChanges)
            {
                CheckoutManager.CheckoutUpdated(this, ref stream);
            }
            else if (StopIfFileNotChanged)
            {
                BaseItem.Dispatcher.BeginInvoke(new Action(() => Stop(null)));
            }
            stream?.Close();
            CheckoutChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ends the checkout: a group ends as a whole; otherwise the lock is released (an error is
        /// shown unless ignored, and the checkout stays), the section removed and the checkout taken
        /// out of its connection.
        /// </summary>
        public void Stop(IParentWindow pwin, bool ignoreErrors = false)
        {
            if (GroupId != null && Parent.CheckoutGroups.TryGetValue(GroupId, out var group))
            {
                group.Stop(pwin, ignoreErrors);
                return;
            }
            lock (Parent)
            {
                try
                {
                    Parent.Connection.ReleasePermanentLock(null, new[] { Id }, ignoreErrors);
                }
                catch (Exception ex)
                {
                    Message.Error(pwin, 94, ex, null, tr._("CheckoutCfFailed", Item?.Name, ex.Unwrap().Message));
                    return;
                }
                var config = new IniConfig(Parent.ConfigFileName);
                if (config.Sections.Remove(Id))
                    config.Save();
                IsInConfig = false;
                Parent.Checkouts.Remove(Id);
                if (Item != null)
                    Parent.CheckoutItems.Remove(Item);
                Parent.Connection.CheckoutsRootItem.OnStructureChanged();
                OnCheckoutStopped();
                Dispose();
            }
        }

        public void Dispose()
        {
            if (m_Disposed)
                return;
            m_Disposed = true;
            m_Watcher?.Dispose();
            m_RetryTimer?.Dispose();
        }
    }
}
