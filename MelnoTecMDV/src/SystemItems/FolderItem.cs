using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
	/// <summary>
	/// A folder of the DMS: its children are loaded from the server; tree views show only the
	/// sub-folders. Its full info (rights, fields, version settings) is loaded on demand, and after a
	/// failed load not again for 30 seconds.
	/// </summary>
	internal class FolderItem : FileSystemEntryItem, ICredentialItem, IActionItem
	{
		/// <summary>
		/// Content views load files, folders and both link kinds; tree views load only folders and
		/// folder links.
		/// </summary>
		private static readonly Type[] s_allTypes = { typeof(FileItem), typeof(FolderItem), typeof(FileLinkItem), typeof(FolderLinkItem) };
		private static readonly Type[] s_folderTypes = { typeof(FolderItem), typeof(FolderLinkItem) };

		private FolderInfo m_info;
		private Task m_fetchActive;
		private DateTime? m_fetchFailed;
		private HashSet<Credential> m_credentials;

		public FolderItem(SystemConnection conn, FileSystemEntry fi)
			: base(conn, fi)
		{
			IconName = "Folder";
			Type = tr._("Ordner");
		}

		public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
		{
			return Connection.GetItems(this, mode == ViewMode.ContentView ? s_allTypes : s_folderTypes, false);
		}

		public override bool HasChildren(ViewMode mode)
		{
			// The content view counts files and sub-folders; every other mode counts only
			// sub-folders, matching s_folderTypes.
			return mode == ViewMode.ContentView ? NumChildren + NumContainers != 0 : NumContainers != 0;
		}

		/// <summary>Renames the folder on the server (as a file is renamed); the shown name follows.</summary>
		public override void SetName(MelnoTec.DMS.ClientPlugin.API.IParentWindow pwin, string value)
		{
			// The comparison trims the new value, but the name stored below is the value as given.
			if (value.Trim() == m_name)
				return;
			// While property changes are ignored, the name is only stored, with no check and no
			// server rename.
			if (!IgnorePropertyChanges)
			{
				if (!UtilityFunctions.ValidFileSystemName(value))
				{
					Message.ErrorBox(pwin, tr._("The name '$name' is not a valid file system name. Please use another name."));
					return;
				}
				// A false result leaves the name unchanged. The lock flag is passed only when this
				// user holds the lock.
				if (!BgJobs.RenameItem(pwin, this, value, Locked && OwnLock))
					return;
			}
			m_name = value;
			OnPropertiesChanged(nameof(Name), nameof(DisplayName));
		}

		public override bool VisibleChild(ViewMode mode, BaseItem item)
		{
			return mode == ViewMode.ContentView || item is FolderItem || item is FolderLinkItem;
		}

		#region Info

		/// <summary>The folder's info from the server (null until loaded).</summary>
		public FolderInfo DataInfo => m_info;

		public override bool HasInfo => m_info != null;

		protected override void LoadInfo(bool async, bool allowRetry)
		{
			// After a failed load, further loads wait 30 seconds unless a retry is allowed; a
			// failure 12 seconds ago still blocks for 18 more.
			if (!allowRetry && m_fetchFailed != null && (DateTime.Now - m_fetchFailed.Value).TotalSeconds < 30)
				return;
			var task = UpdateInfoAsync();
			if (!async)
			{
				try
				{
					// The synchronous load blocks the caller; a failure is logged, not thrown.
					task.Wait();
				}
				catch (AggregateException ex)
				{
					Logging.WriteException(ex.InnerException);
				}
			}
		}

		/// <summary>Loads the folder's info (once at a time).</summary>
		public Task UpdateInfoAsync()
		{
			lock (this)
			{
				// A running load is shared by all callers, so only one server request runs at a
				// time.
				if (m_fetchActive?.IsCompleted == false)
					return m_fetchActive;
				return m_fetchActive = Connection.GetFolderAsync(Id).ContinueWith(t =>
				{
					lock (this)
					{
						if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
						{
							m_info = t.Result;
							// The cached rights are dropped so the next read builds them from the
							// new info.
							m_credentials = null;
							m_fetchFailed = null;
						}
						else
						{
							m_fetchFailed = DateTime.Now;
							// A null result counts as a failure but throws nothing. An exception
							// is rethrown unwrapped, so the task faults and listeners are not
							// notified.
							if (t.Exception != null)
								throw t.Exception.InnerException;
						}
					}
					OnPropertiesChanged(nameof(DataInfo), nameof(HasInfo), nameof(Credentials));
				});
			}
		}

		/// <summary>The folder's path as the user reads it.</summary>
		public string DisplayPath
		{
			get
			{
				var info = m_info;
				if (info == null)
					UpdateInfo(true);
				info = m_info;
				// For example, path "/A/B/" and name "C" give "/A/B/C"; a null path gives "/C".
				// Without info the plain name is returned.
				return info == null ? Name : (info.Path?.TrimEnd('/') ?? string.Empty) + "/" + info.Name;
			}
		}

		/// <summary>The folder has the fields of the DATEV export.</summary>
		public bool HasDatevFields => DataInfo?.Fields?.Any(a => a.FieldId?.StartsWith("Datev.") == true) == true;

		#endregion

		#region ICredentialItem

		public override HashSet<Credential> Credentials
		{
			get
			{
				try
				{
					if (m_credentials != null)
						return m_credentials;
					if (m_info == null)
						UpdateInfo(false);
					// Without info the rights are asked from the server; a null answer gives an
					// empty set.
					return m_credentials = new HashSet<Credential>(m_info?.Credentials ?? Connection.GetCredentials(Id) ?? new Credential[0]);
				}
				catch (Exception e)
				{
					// Any error yields an empty set, which denies every right-based action.
					Logging.WriteException(e);
					return new HashSet<Credential>();
				}
			}
		}

		public HashSet<Credential> ParentCredentials => (Parent as ICredentialItem)?.Credentials ?? new HashSet<Credential>();

		#endregion

		#region IActionItem

		public string FileId => Id;
		public string FileName => Name;
		public CKVersion Version => CKVersion.Zero;
		public byte[] Hash => null;
		public long Size => 0;
		public bool IsVersion => false;
		public bool IsFavorite => Connection.Favorites.ItemIds.Contains(Id);
		public bool AlertUserOnChange => Connection.Favorites.UserNotificationItemIds.Contains(Id);
		public bool CreateVersionCreate => DataInfo?.CreateVersionCreate ?? false;
		public bool CreateVersionCheckin => DataInfo?.CreateVersionCheckin ?? false;
		public bool AutomaticOCR => DataInfo?.AutomaticOCR ?? false;
		public bool CanDatevExport => false;

		// Folders have no document set.
		public bool HasFileDeps(bool forEdit) => false;
		public FileGroupList GetDeps(bool forEdit) => null;

		public bool CanOpen => false;
		public bool CanEdit => false;
		public bool CanCreateVersion => false;
		/// <summary>
		/// Renaming needs the folder unlocked or locked by this user, plus the Rename right on the
		/// folder itself. Deleting checks the parent's right instead.
		/// </summary>
		public override bool CanRename => (!Locked || OwnLock) && Credentials.Contains(Credential.Rename);
		public bool CanArchive => false;
		public bool CanRevertTo => false;
		public bool CanDelete => (!Locked || OwnLock) && ParentCredentials.Contains(Credential.DeleteFolder);
		public bool CanDestroy => Helper.HasPermission(Connection.Configuration, DMSConnection.DESTROY_ACTION) && Credentials.Contains(Credential.DESTROY);
		public bool CanCheckout => false;
		public bool CanStopCheckout => false;
		public bool CanUpdateCheckout => false;
		public bool CanBeFavorite => Helper.HasPermission(Connection.Configuration, DMSConnection.FAVORITE_ACTION);
		public bool CanAlertUserOnChange => IsFavorite;
		public bool CanAddFiles => Credentials.Contains(Credential.ADD_FILE);
		public bool CanReadInfo => true;
		public bool CanLinkTo => true;

		/// <summary>The folder in the tree (the ids of its folder chain, itself last).</summary>
		public GotoPath GotoPath
		{
			get
			{
				if (m_info == null)
					UpdateInfo(false);
				// GuidPath holds ids split by backslash; "\a\b\" gives [a, b], and Id is appended
				// when b is not this folder.
				var path = (m_info?.GuidPath ?? string.Empty).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
				if (path.LastOrDefault() != Id)
					path.Add(Id);
				return new GotoPath { Server = Connection, StructurePath = path.ToArray(), ContentPath = null };
			}
		}

		#endregion
	}
}
