using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// A link in the DMS: an entry that points at another entry (its source).
    /// </summary>
    internal interface ILinkItem
    {
        string SourceId { get; }
        FileSystemEntryItem Source { get; }
    }

    /// <summary>
    /// A link to a file; the file actions work on the file it points at.
    /// </summary>
    internal class FileLinkItem : FileSystemEntryItem, ILinkItem
    {
        private FileSystemEntryItem m_Source;

        public FileLinkItem(SystemConnection conn, FileSystemEntry fi)
            : base(conn, fi)
        {
            Type = tr._("Verknüpfung");
            IconName = "Icon_Link";
            NumChildren = 0;
            NumContainers = 0;
        }

        public string SourceId => LinkTo;

        /// <summary>The linked file (null when it is gone).</summary>
        public FileSystemEntryItem Source => m_Source ??= Connection.GetItem(SourceId) as FileSystemEntryItem;

        public long Size => (Source as FileItem)?.Size ?? 0;

        /// <summary>The item is a file or a link to one.</summary>
        public static bool IsFileItem(BaseItem item) => item is FileItem || (item as FileLinkItem)?.Source is FileItem;

        /// <summary>The file an item stands for (itself or the linked file); null for anything else.</summary>
        public static FileItem AsFileItem(BaseItem item) => item as FileItem ?? (item as FileLinkItem)?.Source as FileItem;
    }
}
