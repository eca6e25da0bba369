using MelnoTec.Common;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// An item the file actions work on (a file, a version of it, an attachment, a root): the file it
    /// stands for, its version and what the user may do with it.
    /// </summary>
    internal interface IActionItem
    {
        string ParentId { get; }
        string FileId { get; }
        string FileName { get; }
        CKVersion Version { get; }
        byte[] Hash { get; }
        long Size { get; }
        bool IsVersion { get; }
        bool IsFavorite { get; }
        bool AlertUserOnChange { get; }
        bool CreateVersionCreate { get; }
        bool CreateVersionCheckin { get; }
        bool AutomaticOCR { get; }
        bool CanDatevExport { get; }

        bool HasFileDeps(bool forEdit);
        FileGroupList GetDeps(bool forEdit);

        bool CanOpen { get; }
        bool CanEdit { get; }
        bool CanCreateVersion { get; }
        bool CanRename { get; }
        bool CanArchive { get; }
        bool CanRevertTo { get; }
        bool CanDelete { get; }
        bool CanDestroy { get; }
        bool CanCheckout { get; }
        bool CanStopCheckout { get; }
        bool CanUpdateCheckout { get; }
        bool CanBeFavorite { get; }
        bool CanAlertUserOnChange { get; }
        bool CanAddFiles { get; }
        bool CanReadInfo { get; }
        bool CanLinkTo { get; }

        GotoPath GotoPath { get; }
    }
}
