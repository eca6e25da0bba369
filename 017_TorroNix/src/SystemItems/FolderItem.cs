using System;
using System.Threading.Tasks;
using TorroNix.Collections;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
	/// <summary>
	/// A folder of the DMS: its children are loaded from the server; tree views show only the
	/// sub-folders.
	/// </summary>
	internal class FolderItem : FileSystemEntryItem
	{
		private static readonly Type[] s_allTypes = { typeof(FileItem), typeof(FolderItem), typeof(FileLinkItem), typeof(FolderLinkItem) };
		private static readonly Type[] s_folderTypes = { typeof(FolderItem), typeof(FolderLinkItem) };

		public FolderItem(SystemConnection conn, FileSystemEntry fi)
			: base(conn, fi)
		{
			IconName = "Folder";
		}

		public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
		{
			return Connection.GetItems(this, mode == ViewMode.ContentView ? s_allTypes : s_folderTypes, false);
		}

		public override bool HasChildren(ViewMode mode)
		{
			return mode == ViewMode.ContentView ? NumChildren + NumContainers != 0 : NumContainers != 0;
		}

		public override bool VisibleChild(ViewMode mode, BaseItem item)
		{
			return mode == ViewMode.ContentView || item is FolderItem || item is FolderLinkItem;
		}
	}
}
