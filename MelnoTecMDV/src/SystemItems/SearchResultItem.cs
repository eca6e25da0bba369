using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
	/// <summary>
	/// A search hit: a document, or one of its versions when <see cref="VersionInfo"/> is set. The hit
	/// comes with the search's short info; UpdateToFullInfo loads the document's (or version's) full
	/// info with its fields and the user's rights.
	/// </summary>
	internal abstract class SearchResultItem : BaseItem, IActionItem
	{
		private HashSet<Credential> m_credentials;

		protected SearchResultItem(SystemConnection conn, FileDataInfo fi, VersionInfo vi)
			: base(conn, fi.Id)
		{
			FileInfo = fi;
			VersionInfo = vi;
		}

		public FileDataInfo FileInfo { get; protected set; }

		public VersionInfo VersionInfo { get; protected set; }

		public override string Name => FileInfo?.Name;

		public string FileName => Name;

		/// <summary>The size of the version hit, else of the document.</summary>
		public long Size => VersionInfo?.Size ?? FileInfo?.Size ?? 0;

		/// <summary>The hit is a version of the document.</summary>
		public bool IsVersion => VersionInfo != null;

		/// <summary>The id of the folder holding the document (the last id of its path).</summary>
		public string ParentId => FileInfo?.GuidPath?.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

		public LockInfo LockInfo => FileInfo?.Lock;

		public bool Locked => LockInfo != null;

		public bool OwnLock => LockInfo?.Flags.HasFlag(LockFlags.OwnLock) == true;

		public bool PermanentLock => LockInfo?.Flags.HasFlag(LockFlags.PermanentLock) == true;

		/// <summary>The search's highlights: field id, then the text with the hits marked.</summary>
		public Dictionary<string, string> Highlighting { get; } = new Dictionary<string, string>();

		/// <summary>The full info has been loaded.</summary>
		public bool HasFullInfo { get; private set; }

		/// <summary>The next UpdateToFullInfo loads the info again even when it has it.</summary>
		public bool ForceUpdate { get; set; }

		/// <summary>The user's rights on the document (as the hit brought them until UpdateCredentials).</summary>
		public HashSet<Credential> Credentials => m_credentials ??= new HashSet<Credential>(FileInfo?.Credentials ?? new Credential[0]);

		public bool CanOpen => Credentials.Contains(Credential.Read);

		public string FileId => Id;

		/// <summary>The version of a version hit, else zero (the document).</summary>
		public CKVersion Version => IsVersion ? new CKVersion(VersionInfo.Version) : CKVersion.Zero;

		public byte[] Hash => UtilityFunctions.FromHexString(IsVersion ? VersionInfo.Hash : FileInfo?.Hash);

		/// <summary>Only the document itself is edited (checked out), never a version hit.</summary>
		public bool CanEdit => !IsVersion && Credentials.Contains(Credential.EDIT);

		public GotoPath GotoPath => FileInfo?.GuidPath == null ? null : new GotoPath
		{
			Server = Connection,
			StructurePath = FileInfo.GuidPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries),
			ContentPath = IsVersion ? new[] { Id, Version.ToString(3) } : new[] { Id }
		};

		private GroupData[] GroupData => IsVersion ? VersionInfo.GroupData : FileInfo?.GroupData;

		public bool HasFileDeps(bool forEdit) => GroupData?.Length > 0;

		public FileGroupList GetDeps(bool forEdit) => HasFileDeps(forEdit) ? new FileGroupList(Connection, Id, VersionInfo?.Version, Helper.CloneGroupDataArr(GroupData)) : null;

		public bool IsFavorite => false;
		public bool AlertUserOnChange => false;
		public bool CreateVersionCreate => false;
		public bool CreateVersionCheckin => false;
		public bool AutomaticOCR => false;
		public bool CanDatevExport => false;
		public bool CanCreateVersion => false;
		public bool CanArchive => false;
		public bool CanRevertTo => false;
		public bool CanDelete => false;
		public bool CanDestroy => false;
		public bool CanCheckout => CanEdit && CheckoutManager.FindCheckout(this) == null;
		public bool CanStopCheckout => false;
		public bool CanUpdateCheckout => false;
		public bool CanBeFavorite => false;
		public bool CanAlertUserOnChange => false;
		public bool CanAddFiles => false;
		public bool CanReadInfo => CanOpen;
		public bool CanLinkTo => false;

		/// <summary>Asks the server for the user's rights on the document again.</summary>
		public void UpdateCredentials()
		{
			try
			{
				m_credentials = new HashSet<Credential>(Connection.GetCredentials(Id) ?? new Credential[0]);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				m_credentials = new HashSet<Credential>();
			}
			OnPropertyChanged(nameof(CanOpen));
		}

		/// <summary>Loads the document's full info (and the version's, for a version hit) unless it is there and no update is asked for.</summary>
		public void UpdateToFullInfo()
		{
			if (HasFullInfo && !ForceUpdate)
				return;
			var file = Connection.GetFile(Id);
			if (file != null)
				FileInfo = file;
			if (VersionInfo != null)
				VersionInfo = Connection.GetVersion(Id, VersionInfo.Version, true) ?? VersionInfo;
			m_credentials = null;
			HasFullInfo = true;
			ForceUpdate = false;
			OnPropertiesChanged(nameof(FileInfo), nameof(VersionInfo), nameof(Name), nameof(CanOpen));
		}
	}
}
