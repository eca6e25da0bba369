/*
 * Walks a folder tree through the DMS connection and totals folders, plain files, links and byte
 * size. BeginIteration fixes the starting path from the parent item and then hands over to the
 * base job, and EnterContainer, given each folder entered, lists its files and links and adds to
 * the counters. The counters are plain fields shared by EnterContainer and the property getters.
 * ProgressInfo snapshots them with the current path for every progress notification.
 * IncludeFileLinkSize must be set before iteration for file-link sizes to reach Size.
 */
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using TorroNix.SystemItems;
using MelveVoTypes = MelnoTec.DMS.Connection.Types;

namespace TorroNix
{
    internal class CountFilesRecursive : RecursiveDBJob
    {
        /// <summary>
        /// Sum of plain-file sizes, plus file-link sizes when IncludeFileLinkSize is set.
        /// </summary>
        private long numSize = 0;
        private int numFolders = 0;
        private int numFiles = 0;
        private int numLinks = 0;
        private bool includeFileLinkSize = false;

        /// <summary>
        /// FolderItem is the only type listed in Types.
        /// </summary>
        public CountFilesRecursive()
        { Types = new System.Type[] {typeof(FolderItem)}; }

        /// <summary>
        /// Prefix for every CurrentPath; set once in BeginIteration.
        /// </summary>
        string basePath = string.Empty;

        public override bool BeginIteration()
        {
            if (Parent is FolderItem)
            {
                // Reloads the item by Id, so a missing item or one that is no longer a folder
                // aborts with false.
                FolderItem cont = Parent.Connection.GetItem(Parent.Id) as FolderItem;
                if (cont == null) return false;
                // Loads the info first if it is missing, so that DataInfo.Path can be read.
                if (!cont.HasInfo) cont.UpdateInfo(false);
                basePath = cont.DataInfo.Path;
            }
            else if (Parent is PACItem || Parent is ServerItem)
            {
                // PAC and server roots have no folder path, so entry names are appended to "/".
                basePath = "/";
            }
            else return false;

            // Sends the initial, still empty counters before the base iteration starts.
            Job.NotifyProgress(-1, 0, tr._("CNT_ACTIVE"), ProgressInfo);

            return base.BeginIteration();
        }

        /// <summary>
        /// Built afresh on each read and keyed by translated labels, so each notification gets its
        /// own snapshot.
        /// </summary>
        public Dictionary<string, string> ProgressInfo
        {
            get
            {
                Dictionary<string, string> po = new Dictionary<string, string>
                {
                    [tr._("CNT_PATH")] = CurrentPath,
                    [tr._("CNT_FILES")] = NumFiles.ToString(),
                    [tr._("CNT_FOLDERS")] = NumFolders.ToString(),
                    [tr._("CNT_SIZE")] = Size.ToString(),
                };

                return po;
            }
        }

        /// <summary>
        /// Example: basePath "/docs" with Path items A and B gives "/docs/A/B".
        /// </summary>
        public string CurrentPath
        {
            get
            {
                string cur = basePath;
                foreach (BaseItem item in this.Path)
                {
                    cur += "/" + item.Name;
                }
                return cur;
            }
        }

        public override bool EnterContainer(BaseItem entry)
        {
            // Counted before the listing, so a folder whose listing is denied still adds to
            // NumFolders.
            ++numFolders;
            var res = this.Parent.Connection.GetEntries(entry.Id,
                MelveVoTypes.FileSystemEntryType.eFtFile |
                MelveVoTypes.FileSystemEntryType.eLinkFile |
                MelveVoTypes.FileSystemEntryType.eLinkFolder);
            // A null listing stops with false, while a denied one returns true with only the
            // folder counted.
            if (res == null) return false;
            if (res.PermissionDenied) return true;

            // calculate size and number of non-link files
            if (res.Entries.Where(a => a.Type == MelveVoTypes.FileSystemEntryType.eFtFile).Count() > 0)
            {
                // NumFiles grows by the number of records GetFiles returns, not by the entry
                // count.
                var files = this.Parent.Connection.GetFiles(res.Entries.Where(a => a.Type == MelveVoTypes.FileSystemEntryType.eFtFile).Select(a => a.Id).ToArray());
                numFiles += files.Length;
                numSize += files.Sum(a => a.Size);
            }

            // calculate number of links to files and folders
            numLinks += res.Entries.Where(a =>
                a.Type == MelveVoTypes.FileSystemEntryType.eLinkFile ||
                a.Type == MelveVoTypes.FileSystemEntryType.eLinkFolder).Count();

            // calculate file sizes of links to files
            if (IncludeFileLinkSize)
            {
                // Only file links with a non-empty LinkTo add size, and they never add to
                // NumFiles; NumLinks counts every link whatever this flag says.
                if (res.Entries.Where(a => a.Type == MelveVoTypes.FileSystemEntryType.eLinkFile && !string.IsNullOrEmpty(a.LinkTo)).Count() > 0)
                {
                    var files = this.Parent.Connection.GetFiles(res.Entries.Where(a => a.Type == MelveVoTypes.FileSystemEntryType.eLinkFile && !string.IsNullOrEmpty(a.LinkTo)).Select(a => a.Id).ToArray());
                    numSize += files.Sum(a => a.Size);
                }
            }

            // Reports the updated counters after each folder.
            Job.NotifyProgress(-1, 0, tr._("CNT_ACTIVE"), ProgressInfo);
            return true;
        }

        #region Getters/Setters
        /// <summary>
        /// Get/Set summed size of all found files.
        /// </summary>
        public long Size
        {
            get { return numSize; }
            set { numSize = value; }
        }

        /// <summary>
        /// Get/Set number of found folders.
        /// </summary>
        public int NumFolders
        {
            get { return numFolders; }
            set { numFolders = value; }
        }

        /// <summary>
        /// Get/Set nummber of found files (without links to files).
        /// </summary>
        public int NumFiles
        {
            get { return numFiles; }
            set { numFiles = value; }
        }

        /// <summary>
        /// Get/Set number of links (to files and folders).
        /// </summary>
        public int NumLinks
        {
            get { return numLinks; }
            set { numLinks = value; }
        }

        /// <summary>
        /// Get/Set whether file links are to be resolved and included in the size count. Default is false.
        /// </summary>
        public bool IncludeFileLinkSize
        {
            get { return includeFileLinkSize; }
            set { includeFileLinkSize = value; }
        }
        #endregion
    }
}
