using MelnoTec.Common;
using System;
using System.Linq;
using TorroNix.SystemItems;

namespace TorroNix.Models
{
    /// <summary>
    /// Picks the folder to save into and the file name. A selected file of that name is updated
    /// (UpdateItem, a new version) instead of adding a new file.
    /// </summary>
    internal class SaveAsFileDialogModel : FileDialogModel
    {
        public SaveAsFileDialogModel(ParentWindowEx pwin, SystemConnection connection)
            : base(pwin, connection)
        {
            Title = tr._("Save as");
            CloseCaption = tr._("Save");
            FileNameEnabled = true;
            ShowVersionAndArchive = true;
        }

        /// <summary>The folder to save into.</summary>
        public BaseItem DestItem { get; private set; }

        /// <summary>The existing file to update, or null for a new file.</summary>
        public BaseItem UpdateItem { get; private set; }

        protected override void UpdateSelection()
        {
            var file = SelectedFiles.OfType<FileItem>().FirstOrDefault();
            if (file != null)
                FileName = file.Name;
        }

        protected override bool InternalCanClose() => base.InternalCanClose() && (SelectedFolder as IActionItem)?.CanAddFiles == true;

        protected override bool InternalCanCloseOnDoubleClick() => SelectedFiles.OfType<FileItem>().Any() && InternalCanClose();

        protected override bool DoClose()
        {
            if (!UtilityFunctions.ValidFileSystemName(FileName))
            {
                Message.ErrorBox(Window, tr._("'{0}' is not a valid file name.", FileName));
                return false;
            }
            DestItem = SelectedFolder;
            UpdateItem = SelectedFiles.OfType<FileItem>().FirstOrDefault(a => string.Equals(a.Name, FileName, StringComparison.CurrentCultureIgnoreCase));
            GotoItem = (SelectedFolder as IActionItem)?.GotoPath ?? GotoItem;
            return true;
        }
    }
}
