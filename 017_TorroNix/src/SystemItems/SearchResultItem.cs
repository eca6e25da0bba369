using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
	/// <summary>
	/// A search hit: a document, or one of its versions when <see cref="VersionInfo"/> is set.
	/// </summary>
	internal abstract class SearchResultItem : BaseItem
	{
		protected SearchResultItem(SystemConnection conn, FileDataInfo fi, VersionInfo vi)
			: base(conn, fi.Id)
		{
			FileInfo = fi;
			VersionInfo = vi;
		}

		public FileDataInfo FileInfo { get; protected set; }

		public VersionInfo VersionInfo { get; protected set; }

		public override string Name => FileInfo?.Name;

		public LockInfo LockInfo => FileInfo?.Lock;

		public bool Locked => LockInfo != null;

		public bool OwnLock => LockInfo?.Flags.HasFlag(LockFlags.OwnLock) == true;
	}
}
