using System.Collections.Generic;
using MelnoTec.Common;
using System.Linq;
using TorroNix.SystemItems;

namespace TorroNix.Models
{
    /// <summary>
    /// Picks files (or, with selectFolder, folders) on a connection. The chosen items are SelItems;
    /// after closing GotoItem holds the folder the dialog ended in.
    /// </summary>
    internal class OpenFileDialogModel : FileDialogModel
    {
        private readonly bool m_selectFolder;
        private readonly bool m_hideFileVersions;

        public OpenFileDialogModel(ParentWindowEx pwin, SystemConnection connection, bool selectFolder, bool hideFileVersions = false)
            : base(pwin, connection)
        {
            m_selectFolder = selectFolder;
            m_hideFileVersions = hideFileVersions;
            Title = selectFolder ? tr._("Select folder") : tr._("Open file");
            CloseCaption = selectFolder ? tr._("Select") : tr._("Open");
            FileNameEnabled = false;
        }

        /// <summary>
        /// The selected items the dialog may return: files (not folders) when picking files; when picking
        /// folders the selected folders, else the folder shown.
        /// </summary>
        public IEnumerable<BaseItem> SelItems
        {
            get
            {
                if (m_selectFolder)
                {
                    var folders = SelectedFiles.Where(a => !(a is FileItem) && !(a is VersionItem)).ToArray();
                    return folders.Length > 0 ? folders : (SelectedFolder != null ? new[] { SelectedFolder } : new BaseItem[0]);
                }
                return SelectedFiles.Where(a => a is FileItem || a is VersionItem).ToArray();
            }
        }

        protected override void UpdateSelection()
        {
            FileName = string.Join("; ", SelItems.Select(a => a.Name));
        }

        protected override bool InternalCanClose() => SelItems.Any() && (MultiSelection || SelItems.Count() == 1);

        protected override bool InternalCanCloseOnDoubleClick() => !m_selectFolder && InternalCanClose();

        protected override bool DoClose()
        {
            GotoItem = (SelectedFolder as IActionItem)?.GotoPath ?? GotoItem;
            return true;
        }

        protected override bool IsItemAllowed(BaseItem item)
        {
            if (m_hideFileVersions && item is VersionItem)
                return false;
            if (m_selectFolder && (item is FileItem || item is VersionItem))
                return false;
            return base.IsItemAllowed(item);
        }

        protected override void OnSelectedFolderChanged()
        {
            base.OnSelectedFolderChanged();
            UpdateSelection();
        }
    }
}
