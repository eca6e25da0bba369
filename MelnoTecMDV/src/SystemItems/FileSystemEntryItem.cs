using System;
using System.Collections.Generic;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
	/// <summary>
	/// An item that stands for an entry of the DMS file system (folder, file, link, field, field group):
	/// name, parent, time stamp, lock and child counts as the server reported them.
	/// </summary>
	internal abstract class FileSystemEntryItem : BaseItem, ILockableItem
	{
		protected string m_name;
		private FileSystemEntry m_entry;

		protected FileSystemEntryItem(SystemConnection conn, FileSystemEntry fi)
			: base(conn, fi.Id)
		{
			m_entry = fi;
			m_name = fi.Name;
			NumChildren = fi.NumChildren;
			NumContainers = fi.NumContainers;
		}

		/// <summary>
		/// The entry as the server last reported it.
		/// </summary>
		public FileSystemEntry Entry
		{
			get => m_entry;
			set
			{
				m_entry = value;
				m_name = value.Name;
				NumChildren = value.NumChildren;
				NumContainers = value.NumContainers;
				OnPropertiesChanged(nameof(Entry), nameof(Name), nameof(Date), nameof(LockInfo), nameof(Locked), nameof(OwnLock));
			}
		}

		/// <summary>
		/// While set, a new name is taken as it is (no check, no rename on the server).
		/// </summary>
		public bool IgnorePropertyChanges { get; set; }

		public override string Name => m_name;

		public string ParentId => m_entry.Parent;

		public string LinkTo => m_entry.LinkTo;

		public override DateTime? Date => m_entry.Timestamp;

		public LockInfo LockInfo => m_entry.Lock;

		public bool Locked => LockInfo != null;

		/// <summary>
		/// The lock is this session's own (the server marks it so).
		/// </summary>
		public bool OwnLock => LockInfo?.Flags.HasFlag(LockFlags.OwnLock) == true;

		/// <summary>The lock is a permanent one (a checkout's).</summary>
		public bool PermanentLock => LockInfo?.Flags.HasFlag(LockFlags.PermanentLock) == true;

		/// <summary>A permanent lock taken by this machine (a checkout: its lock id is the machine id).</summary>
		public bool IsLocalLock => LockInfo?.Flags.HasFlag(LockFlags.PermanentLock) == true && string.Equals(LockInfo.LockId, TorroNix.Properties.Settings.Default.MachineId, StringComparison.InvariantCultureIgnoreCase);

		public DateTime? LockTimestamp => LockInfo?.LockTimestamp;

		/// <summary>The lock may be dropped: the user's own lock, or the right to drop others' locks.</summary>
		public bool CanDropLock => Locked && (OwnLock || Credentials?.Contains(Credential.DropLocks) == true);

		/// <summary>The item's full info has been loaded from the server.</summary>
		public virtual bool HasInfo => true;

		/// <summary>The user's rights on the item (null when the kind of item has none).</summary>
		public virtual HashSet<Credential> Credentials => null;

		/// <summary>
		/// Loads the item's full info before returning (its callers, wait: false included, read the info
		/// right after); allowRetry = false keeps the retry pause after a failed load.
		/// </summary>
		public void UpdateInfo(bool wait = true, bool allowRetry = true) => LoadInfo(false, allowRetry);

		protected virtual void LoadInfo(bool async, bool allowRetry)
		{
		}
	}
}
