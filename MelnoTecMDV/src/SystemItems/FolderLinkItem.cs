using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using TorroNix.Collections;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// A link to a folder: it shows the linked folder's content.
    /// </summary>
    internal class FolderLinkItem : FileSystemEntryItem, ILinkItem
    {
        private FileSystemEntryItem m_Source;

        public FolderLinkItem(SystemConnection conn, FileSystemEntry fi)
            : base(conn, fi)
        {
            Type = tr._("Weiterleitung");
            IconName = "Icon_Link_Folder";
        }

        public string SourceId => LinkTo;

        /// <summary>The linked folder (null when it is gone).</summary>
        public FileSystemEntryItem Source => m_Source ??= Connection.GetItem(SourceId) as FileSystemEntryItem;

        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
            => Source?.GetChildItems(mode) ?? Task.FromResult(BaseItem.EmptyList);

        public override bool HasChildren(ViewMode mode) => Source?.HasChildren(mode) ?? false;

        public override bool VisibleChild(ViewMode mode, BaseItem item) => Source?.VisibleChild(mode, item) ?? false;

        /// <summary>The item is a folder or a link to one.</summary>
        public static bool IsFolderItem(BaseItem item) => item is FolderItem || (item as FolderLinkItem)?.Source is FolderItem;

        /// <summary>The folder an item stands for (itself or the linked folder); null for anything else.</summary>
        public static FolderItem AsFolderItem(BaseItem item) => item as FolderItem ?? (item as FolderLinkItem)?.Source as FolderItem;
    }
}
