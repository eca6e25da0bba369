/*
 * Translates between the PAC layer's types and the DMS-facing types as extension methods, in both
 * directions. Flag enums are mapped member by member, and record types are copied field by field.
 * Some record conversions also query the PAC.PACFile for entry names, child counts and parent
 * chains. The larger conversions call the smaller ones: file, version and folder info call the
 * field-data, subfile-link and folder-field converters, and those call the flag converters. Most
 * methods return null for a null source, and null source collections become empty arrays.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{

	// ===========================================================

	static class PACTypeConversions
	{

		/// <summary>
		/// Maps each PAC entry-type flag to the DMS flag of the same name, so the two enums need
		/// not share numeric values. Combined flags carry over bit by bit: Folder|FolderLink comes
		/// out as Folder|FolderLink. Bits with no listed counterpart are dropped, and an input with
		/// none of them yields Unknown.
		/// </summary>
		public static FileSystemEntryType ToDMSType(this PAC.PacFSEntryType type)
		{
			FileSystemEntryType dmsType = FileSystemEntryType.Unknown;

			if (type.HasFlag(PAC.PacFSEntryType.Folder))
				dmsType |= FileSystemEntryType.Folder;
			if (type.HasFlag(PAC.PacFSEntryType.File))
				dmsType |= FileSystemEntryType.File;
			if (type.HasFlag(PAC.PacFSEntryType.FolderLink))
				dmsType |= FileSystemEntryType.FolderLink;
			if (type.HasFlag(PAC.PacFSEntryType.FileLink))
				dmsType |= FileSystemEntryType.FileLink;
			if (type.HasFlag(PAC.PacFSEntryType.FieldGroup))
				dmsType |= FileSystemEntryType.FieldGroup;
			if (type.HasFlag(PAC.PacFSEntryType.Field))
				dmsType |= FileSystemEntryType.Field;
			if (type.HasFlag(PAC.PacFSEntryType.DeletedField))
				dmsType |= FileSystemEntryType.DeletedField;
			if (type.HasFlag(PAC.PacFSEntryType.InternalField))
				dmsType |= FileSystemEntryType.InternalField;
			if (type.HasFlag(PAC.PacFSEntryType.DeletedFile))
				dmsType |= FileSystemEntryType.DeletedFile;
			if (type.HasFlag(PAC.PacFSEntryType.Subfile))
				dmsType |= FileSystemEntryType.Subfile;

			return dmsType;
		}

		/// <summary>
		/// Inverse of the PAC-to-DMS entry-type mapping, testing bits with a mask instead of
		/// HasFlag. A DMS value with none of the listed bits gives PAC Unknown. Adding a member to
		/// either enum requires a new line in both directions, or that bit is silently lost on a
		/// round trip.
		/// </summary>
		public static PAC.PacFSEntryType ToPACType(this FileSystemEntryType type)
		{
			PAC.PacFSEntryType pacType = PAC.PacFSEntryType.Unknown;

			if ((type & FileSystemEntryType.Folder) != 0)
				pacType |= PAC.PacFSEntryType.Folder;
			if ((type & FileSystemEntryType.File) != 0)
				pacType |= PAC.PacFSEntryType.File;
			if ((type & FileSystemEntryType.FolderLink) != 0)
				pacType |= PAC.PacFSEntryType.FolderLink;
			if ((type & FileSystemEntryType.FileLink) != 0)
				pacType |= PAC.PacFSEntryType.FileLink;
			if ((type & FileSystemEntryType.FieldGroup) != 0)
				pacType |= PAC.PacFSEntryType.FieldGroup;
			if ((type & FileSystemEntryType.Field) != 0)
				pacType |= PAC.PacFSEntryType.Field;
			if ((type & FileSystemEntryType.DeletedField) != 0)
				pacType |= PAC.PacFSEntryType.DeletedField;
			if ((type & FileSystemEntryType.InternalField) != 0)
				pacType |= PAC.PacFSEntryType.InternalField;
			if ((type & FileSystemEntryType.DeletedFile) != 0)
				pacType |= PAC.PacFSEntryType.DeletedFile;
			if ((type & FileSystemEntryType.Subfile) != 0)
				pacType |= PAC.PacFSEntryType.Subfile;

			return pacType;
		}

		/// <summary>
		/// Copies subfile flags name by name starting from None, so unlisted PAC bits do not reach
		/// the DMS value.
		/// </summary>
		public static SubfileFlags ToDMSType(this PAC.PacSubfileFlags type)
		{
			SubfileFlags dmsType = SubfileFlags.None;

			if (type.HasFlag(PAC.PacSubfileFlags.HeadVersion))
				dmsType |= SubfileFlags.HeadVersion;
			if (type.HasFlag(PAC.PacSubfileFlags.LastestVersion))
				dmsType |= SubfileFlags.LastestVersion;
			if (type.HasFlag(PAC.PacSubfileFlags.FileAttachment))
				dmsType |= SubfileFlags.FileAttachment;
			if (type.HasFlag(PAC.PacSubfileFlags.SyncedToWorkingCopy))
				dmsType |= SubfileFlags.SyncedToWorkingCopy;
			if (type.HasFlag(PAC.PacSubfileFlags.PdfDocument))
				dmsType |= SubfileFlags.PdfDocument;
			if (type.HasFlag(PAC.PacSubfileFlags.EInvoicePreview))
				dmsType |= SubfileFlags.EInvoicePreview;
			if (type.HasFlag(PAC.PacSubfileFlags.EInvoiceValidation))
				dmsType |= SubfileFlags.EInvoiceValidation;
			if (type.HasFlag(PAC.PacSubfileFlags.ZUGFeRD))
				dmsType |= SubfileFlags.ZUGFeRD;
			if (type.HasFlag(PAC.PacSubfileFlags.EInvoiceValidationData))
				dmsType |= SubfileFlags.EInvoiceValidationData;

			return dmsType;
		}

		/// <summary>
		/// Reverse of the subfile-flag mapping above; keep both lists in step when flags are added.
		/// </summary>
		public static PAC.PacSubfileFlags ToPACType(this SubfileFlags type)
		{
			PAC.PacSubfileFlags pacType = PAC.PacSubfileFlags.None;

			if ((type & SubfileFlags.HeadVersion) != 0)
				pacType |= PAC.PacSubfileFlags.HeadVersion;
			if ((type & SubfileFlags.LastestVersion) != 0)
				pacType |= PAC.PacSubfileFlags.LastestVersion;
			if ((type & SubfileFlags.FileAttachment) != 0)
				pacType |= PAC.PacSubfileFlags.FileAttachment;
			if ((type & SubfileFlags.SyncedToWorkingCopy) != 0)
				pacType |= PAC.PacSubfileFlags.SyncedToWorkingCopy;
			if ((type & SubfileFlags.PdfDocument) != 0)
				pacType |= PAC.PacSubfileFlags.PdfDocument;
			if ((type & SubfileFlags.EInvoicePreview) != 0)
				pacType |= PAC.PacSubfileFlags.EInvoicePreview;
			if ((type & SubfileFlags.EInvoiceValidation) != 0)
				pacType |= PAC.PacSubfileFlags.EInvoiceValidation;
			if ((type & SubfileFlags.ZUGFeRD) != 0)
				pacType |= PAC.PacSubfileFlags.ZUGFeRD;
			if ((type & SubfileFlags.EInvoiceValidationData) != 0)
				pacType |= PAC.PacSubfileFlags.EInvoiceValidationData;

			return pacType;
		}

		/// <summary>
		/// Only Optional, PerVersion, RefField and RefFilename are carried over; any other
		/// field-flag bit is dropped.
		/// </summary>
		public static FieldFlags ToDMSType(this PAC.PacFieldFlags type)
		{
			FieldFlags dmsType = FieldFlags.None;

			if (type.HasFlag(PAC.PacFieldFlags.Optional))
				dmsType |= FieldFlags.Optional;
			if (type.HasFlag(PAC.PacFieldFlags.PerVersion))
				dmsType |= FieldFlags.PerVersion;
			if (type.HasFlag(PAC.PacFieldFlags.RefField))
				dmsType |= FieldFlags.RefField;
			if (type.HasFlag(PAC.PacFieldFlags.RefFilename))
				dmsType |= FieldFlags.RefFilename;

			return dmsType;
		}

		/// <summary>
		/// Mirror of the field-flag mapping, used when folder fields are written back to the PAC
		/// side.
		/// </summary>
		public static PAC.PacFieldFlags ToPACType(this FieldFlags type)
		{
			PAC.PacFieldFlags pacType = PAC.PacFieldFlags.None;

			if ((type & FieldFlags.Optional) != 0)
				pacType |= PAC.PacFieldFlags.Optional;
			if ((type & FieldFlags.PerVersion) != 0)
				pacType |= PAC.PacFieldFlags.PerVersion;
			if ((type & FieldFlags.RefField) != 0)
				pacType |= PAC.PacFieldFlags.RefField;
			if ((type & FieldFlags.RefFilename) != 0)
				pacType |= PAC.PacFieldFlags.RefFilename;

			return pacType;
		}

		/// <summary>
		/// Builds a listing entry, including lock state and child counts, for one PAC entry. The
		/// meaning of the counts depends on the entry kind, and entries that are neither containers
		/// nor files keep the counts the new object starts with. A null entry or a null PAC.PACFile
		/// gives null.
		/// </summary>
		public static FileSystemEntry ToDMSType(this PAC.PacFSEntry from, PACConnection conn, PAC.PACFile pac, PAC.PacFSEntryType types)
		{
			if (from == null || pac == null) return null;

			FileSystemEntry to = new FileSystemEntry();
			to.Id = from.Id;
			to.Name = from.Name;
			to.Parent = from.Parent;
			to.Type = from.Type.Enum.ToDMSType();
			to.Timestamp = from.Timestamp;
			// One GetLockInfo call on the connection is made for every entry converted, so listing
			// N entries makes N lookups.
			to.Lock = conn.GetLockInfo(to.Id);
			to.LinkTo = from.LinkTo;

			// Folders and field groups split their children into leaf-like entries (files, fields,
			// links) and nested containers, each counted by NumEntries with a type mask.
			if ((from.Type.Enum & (PAC.PacFSEntryType.Folder | PAC.PacFSEntryType.FieldGroup)) != 0)
			{
				to.NumChildren = pac.NumEntries(to.Id, PAC.PacFSEntryType.File | PAC.PacFSEntryType.Field | PAC.PacFSEntryType.FileLink | PAC.PacFSEntryType.FolderLink);
				to.NumContainers = pac.NumEntries(to.Id, PAC.PacFSEntryType.Folder | PAC.PacFSEntryType.FieldGroup);
			}
			else if ((from.Type.Enum & (PAC.PacFSEntryType.File | PAC.PacFSEntryType.DeletedFile)) != 0)
			{
				// For files and deleted files the counts are used differently: NumContainers
				// counts entries of the caller-supplied types under the file id, and NumChildren
				// is the number of versions. Getting that number requires a full GetFile call.
				to.NumContainers = pac.NumEntries(to.Id, types);
				to.NumChildren = (uint)pac.GetFile(from.Id, default(PAC.PacGetFilesFlag)).Versions.Length;
			}

			return to;
		}

		/// <summary>
		/// Copies the timespan's name and its day, month and year parts.
		/// </summary>
		public static ArchiveTimespan ToDMSType(this PAC.PacArchiveTimespan from)
		{
			if (from == null)
				return null;
			else
				return new ArchiveTimespan
				{
					Name = from.Name,
					Days = from.Days,
					Months = from.Months,
					Years = from.Years
				};
		}
		
		/// <summary>
		/// Builds the client-side connection configuration from the PAC file's settings. The
		/// permission list depends only on the ReadOnly flag.
		/// </summary>
		public static ConnectionConfiguration ToDMSConfig(this PAC.PACFile from)
		{
			if (from == null)
				return null;

			var config = new ConnectionConfiguration();
			config.DisplayedVersionFields = from.DisplayedVersionFields;
			config.DefaultVersionIncrement = from.DefaultVersionIncrement;
			// Each timespan is converted through the converter above; a missing list becomes an
			// empty array rather than null.
			if (from.ArchiveTimespans != null)
				config.ArchiveTimespans = from.ArchiveTimespans.Select(ts => ts.ToDMSType()).ToArray();
			else
				config.ArchiveTimespans = new ArchiveTimespan[0];

			if (from.ReadOnly)
			{
				// A read-only file advertises only credential, favorites-viewing and export
				// permissions. Edit, field-manager and link features are absent from this list.
				config.Permissions = new string[] { "has_credentials", "show_favorites", "data_export" };
			}
			else
			{
				// The writable permission set adds the DMSConnection.SUPPORTS_LINKS constant
				// alongside the literal permission names.
				config.Permissions = new string[]
				{
					"field_mgr", "change_password", "custom_timespan", "favorites", "drop_locks", "create_file_in_root", "data_export",
					DMSConnection.SUPPORTS_LINKS
				};
			}

			config.Configuration = from.ConfigurationDict;

			return config;
		}

		/// <summary>
		/// Assembles the file detail record by copying the PAC info, resolving name and path
		/// through GetEntry lookups, and splitting subfile links into group and attachment data.
		/// The supplied credentials are attached unchanged.
		/// </summary>
		public static FileDataInfo ToDMSType(this PAC.PacFileInfo from, PAC.PACFile pac, Credential[] credentials)
		{
			if (from == null || pac == null) return null;

			FileDataInfo to = new FileDataInfo();

			to.Id = from.Id;
			to.Archived = from.Archived;
			to.ArchivedBy = from.ArchivedBy;
			to.Created = from.Created;
			to.CreatedBy = from.CreatedBy;
			to.ExpirationDate = from.ExpirationDate;
			to.Modified = from.Modified;
			to.ModifiedBy = from.ModifiedBy;
			to.Size = from.Size;
			to.OnLastVersion = from.OnLastVersion;
			// An empty or null MaxVersion stays an empty string. Otherwise it is formatted through
			// Common.CKVersion.ToString with 3, the same argument used for every version string in
			// this class.
			to.MaxVersion = string.IsNullOrEmpty(from.MaxVersion) ? "" : Common.CKVersion.ToString(from.MaxVersion, 3);
			to.Hash = from.Hash;

			// The file's own entry supplies its name; the path is built from its ancestors only,
			// so the file name itself is not part of Path.
			var item = pac.GetEntry(from.Id);
			to.Name = item.Name;
			var subPath = "";
			var guidPath = "";
			// A file whose parent is the fixed id checked here gets the single-separator path, and
			// the loop below does not run.
			if (item.Parent == "00000000-0000-4000-a000-000000000000")
			{
				subPath = @"\";
				guidPath = @"\";
			}
			// Walks up one GetEntry call per level, prepending names and ids. For a file under B,
			// where B sits under A and A's parent is the fixed id: first "\B", then "\A\B", then
			// the loop stops. GuidPath is built the same way from the entry ids.
			while (item.Parent != "00000000-0000-4000-a000-000000000000")
			{
				item = pac.GetEntry(item.Parent);
				subPath = @"\" + item.Name + subPath;
				guidPath = @"\" + item.Id + guidPath;
			}
			to.Path = subPath;
			to.GuidPath = guidPath;

			// File-level field data is stamped with CKVersion.Zero, unlike the per-version data
			// built in the VersionInfo conversion.
			if (from.FieldData != null)
				to.FieldData = from.FieldData.Select(f => f.ToDMSType(from.Id, Common.CKVersion.Zero)).ToArray();
			else
				to.FieldData = new FieldData[0];

			if (from.SubfileLinks != null)
			{
				// Links are split on the FileAttachment flag, so each link lands in exactly one of
				// GroupData or AttachmentData. ToSubfileLinkArray merges the two arrays again when
				// writing back.
				to.GroupData = from.SubfileLinks.Where(f => !f.Flags.HasAnyFlag(PAC.PacSubfileFlags.FileAttachment)).Select(f => f.ToDMSType(from.Id, Common.CKVersion.Zero)).ToArray();
				to.AttachmentData = from.SubfileLinks.Where(f => f.Flags.HasAnyFlag(PAC.PacSubfileFlags.FileAttachment)).Select(f => f.ToDMSType(from.Id, Common.CKVersion.Zero)).ToArray();
			}
			else
			{
				to.GroupData = new GroupData[0];
				to.AttachmentData = new GroupData[0];
			}
			// A missing binary version becomes an empty string here; the VersionInfo conversion
			// instead falls back to the version text.
			to.BinaryVersion = string.IsNullOrEmpty(from.BinaryVersion) ? "" : from.BinaryVersion;

			to.Credentials = credentials;

			// Always false here; this converter is only reached with data that was actually read.
			to.AccessDenied = false;

			return to;
		}

		/// <summary>
		/// The file id and version are supplied by the caller because the PAC field data carries
		/// neither; the version is rendered with ToString(3).
		/// </summary>
		public static FieldData ToDMSType(this PAC.PacFieldData from, string fileId, Common.CKVersion version)
		{
			if (from == null) return null;

			return new FieldData()
			{
				Data = from.Data,
				FieldId = from.FieldId,
				FileId = fileId,
				Version = version.ToString(3)
			};
		}

		/// <summary>
		/// Drops FileId and Version, since the PAC field data holds only the field id and its data.
		/// </summary>
		public static PAC.PacFieldData ToPACType(this FieldData from)
		{
			if (from == null) return null;

			return new PAC.PacFieldData()
			{
				Data = from.Data,
				FieldId = from.FieldId
			};
		}

		/// <summary>
		/// Pairs a subfile link with its owning file id and version, converting its flags through
		/// the subfile-flag mapping.
		/// </summary>
		public static GroupData ToDMSType(this PAC.PacSubfileLink from, string fileId, Common.CKVersion version)
		{
			if (from == null) return null;

			return new GroupData()
			{
				FileId = fileId,
				Version = version.ToString(3),
				SubfileId = from.SubfileId,
				SubfileVersion = from.SubfileVersion,
				Deleted = from.Deleted,
				DeletedBy = from.DeletedBy,
				LastName = from.LastName,
				Flags = from.Flags.Enum.ToDMSType()
			};
		}

		/// <summary>
		/// The owning file id and version are not carried back. The flags are mapped and then cast
		/// into PAC.PacFlags&lt;PAC.PacSubfileFlags&gt;.
		/// </summary>
		public static PAC.PacSubfileLink ToPACType(this GroupData from)
		{
			if (from == null) return null;

			return new PAC.PacSubfileLink()
			{
				SubfileId = from.SubfileId,
				SubfileVersion = from.SubfileVersion,
				Deleted = from.Deleted,
				DeletedBy = from.DeletedBy,
				LastName = from.LastName,
				Flags = (PAC.PacFlags<PAC.PacSubfileFlags>)from.Flags.ToPACType()
			};
		}

		/// <summary>
		/// Parses the PAC version once into a CKVersion, which is used both for the version string
		/// and for stamping every nested field and group entry.
		/// </summary>
		public static VersionInfo ToDMSType(this PAC.PacVersionInfo from, string fileId)
		{
			if (from == null) return null;

			var ver = new Common.CKVersion(from.Version);

			VersionInfo to = new VersionInfo();

			to.Id = fileId;
			to.Version = ver.ToString(3);
			to.Size = from.Size;
			to.Hash = from.Hash;
			to.Created = from.Created;
			to.CreatedBy = from.CreatedBy;

			if (from.FieldData != null)
				to.FieldData = from.FieldData.Select(f => f.ToDMSType(fileId, ver)).ToArray();
			else
				to.FieldData = new FieldData[0];

			if (from.SubfileLinks != null)
			{
				to.GroupData = from.SubfileLinks.Where(f => !f.Flags.HasAnyFlag(PAC.PacSubfileFlags.FileAttachment)).Select(f => f.ToDMSType(fileId, ver)).ToArray();
				to.AttachmentData = from.SubfileLinks.Where(f => f.Flags.HasAnyFlag(PAC.PacSubfileFlags.FileAttachment)).Select(f => f.ToDMSType(fileId, ver)).ToArray();
			}
			else
			{
				to.GroupData = new GroupData[0];
				to.AttachmentData = new GroupData[0];
			}
			// Without an explicit binary version the record reports its own formatted version, so
			// BinaryVersion is never empty after this line.
			to.BinaryVersion = string.IsNullOrEmpty(from.BinaryVersion) ? to.Version : from.BinaryVersion;

			return to;
		}

		/// <summary>
		/// Builds folder details the same way the file-info converter does, but the folder's own
		/// name is excluded from Path. A folder B under A yields "\A".
		/// </summary>
		public static FolderInfo ToDMSType(this PAC.PacFolderInfo from, PAC.PACFile pac, Credential[] credentials)
		{
			if (from == null || pac == null) return null;

			FolderInfo to = new FolderInfo();

			to.Created = from.Created;
			to.CreatedBy = from.CreatedBy;
			to.Id = from.Id;
			to.Modified = from.Modified;
			to.ModifiedBy = from.ModifiedBy;

			var item = pac.GetEntry(from.Id);
			to.Name = item.Name;
			// Only entries typed exactly File or Folder are counted; links and fields are not
			// included in these numbers.
			to.NumFiles = (int)pac.NumEntries(to.Id, PAC.PacFSEntryType.File);
			to.NumFolders = (int)pac.NumEntries(to.Id, PAC.PacFSEntryType.Folder);

			var subPath = "";
			var guidPath = "";
			// A null parent is treated like the fixed top-level id, so such folders get "\"
			// without entering the loop.
			if (item.Parent == null || item.Parent == "00000000-0000-4000-a000-000000000000")
			{
				subPath = @"\";
				guidPath = @"\";
			}
			else
			{
				while (item.Parent != "00000000-0000-4000-a000-000000000000")
				{
					item = pac.GetEntry(item.Parent);
					subPath = @"\" + item.Name + subPath;
					guidPath = @"\" + item.Id + guidPath;
				}
			}
			to.Path = subPath;
			to.GuidPath = guidPath;

			// The lambda increments the captured counter, and ToArray runs it in sequence order,
			// so fields get positions 0, 1, 2 and so on in their PAC order.
			int position = 0;
			to.Fields = from.Fields.Select(f => f.ToDMSType(from.Id, position++)).ToArray();

			// Copies the configuration into a new dictionary, so later changes to the result do
			// not touch the PAC object; a null configuration stays null.
			to.Configuration = from.Configuration == null ? null : from.Configuration.ToDictionary(k => k.Key, k => k.Value);

			to.Credentials = credentials;
			return to;
		}

		/// <summary>
		/// The position is not stored on the PAC side; the folder conversion passes it in from the
		/// field's order in the list.
		/// </summary>
		public static FolderField ToDMSType(this PAC.PacFolderField from, string folderId, int position)
		{
			if (from == null) return null;

			return new FolderField()
			{
				FieldId = from.FieldId,
				Flags = from.Flags.Enum.ToDMSType(),
				FolderId = folderId,
				Position = position,
				DefaultValue = from.DefaultValue
			};
		}

		/// <summary>
		/// Despite its name, this converts a DMS folder field back to the PAC form; FolderId and
		/// Position are not carried over.
		/// </summary>
		public static PAC.PacFolderField ToDMSType(this FolderField from)
		{
			if (from == null) return null;

			return new PAC.PacFolderField()
			{
				FieldId = from.FieldId,
				Flags = (PAC.PacFlags<PAC.PacFieldFlags>)from.Flags.ToPACType(),
				DefaultValue = from.DefaultValue
			};
		}

		/// <summary>
		/// The display name comes from the field's filesystem entry, looked up by id in the
		/// PAC.PACFile.
		/// </summary>
		public static MetaField ToDMSType(this PAC.PacMetaField from, PAC.PACFile pac)
		{
			if (from == null || pac == null) return null;

			var field = pac.GetEntry(from.Id);

			return new MetaField()
			{
				Id = from.Id,
				Config = from.Config,
				Type = from.Type,

				Name = field.Name,
				ReadOnly = (PAC.PacFSEntryType)field.Type == PAC.PacFSEntryType.DeletedField,
				ConfigReadOnly = false,
				Num = 0
			};
		}

		/// <summary>
		/// Wraps a single PAC entry event into a one-item notification batch, keyed "item" and
		/// "parent", with the caller choosing the notification type.
		/// </summary>
		public static DMSItemNotificationEventArgs ToDMSType(this PAC.PACEntryEventArgs from, DMSItemNotification.NotificationType type)
		{
			var values = new Dictionary<string, string>();
			values["item"] = from.Item;
			values["parent"] = from.Parent;

			return new DMSItemNotificationEventArgs(new DMSItemNotification[] { new DMSItemNotification(type, values) });
		}

		public static QueryEntry ToDMSType(this PAC.PacSavedQuery from)
		{
			if (from == null) return null;

			return new QueryEntry()
			{
				QueryID = from.QueryID,
				Name = from.Name,
				Description = from.Description,
				Query = from.Query,
				UserId = PAC.PACFile.CurrentUserId,
				Parameters = from.Parameters?.ToDictionary(k => k.Key, v => v.Value) ?? new Dictionary<string, string>()
			};
		}

		/// <summary>
		/// Parameters are copied into a new dictionary; UserId is not sent back to the PAC side.
		/// </summary>
		public static PAC.PacSavedQuery ToPACType(this QueryEntry from)
		{
			if (from == null) return null;

			return new PAC.PacSavedQuery()
			{
				QueryID = from.QueryID,
				Name = from.Name,
				Description = from.Description,
				Query = from.Query,
				Parameters = from.Parameters.ToDictionary(k => k.Key, v => v.Value)
			};
		}

		public static JournalEntry ToJournalEntry(this PAC.PacJournalEntry from, string id)
		{
			// The numeric journal id is cast to int for Counter. The caller's id becomes
			// ServerSession, and a null parameter map becomes an empty dictionary.
			return new JournalEntry()
			{
				Counter = (int)from.Id,
				Date = from.Timestamp,
				EntryID = from.ItemId,
				EntryType = from.ItemType,
				Name = from.Name,
				DisplayName = from.UserDisplayName,
				Action = from.Action,
				SessionID = from.SessionID,
				Path = from.Path,
				ServerSession = id,
				Parameter = from.Parameter == null ? new Dictionary<string, string>() : from.Parameter.ToDictionary(kvp => kvp.Key, kv => kv.Value)
			};
		}

		/// <summary>
		/// Converts and joins two GroupData sequences into one PAC link array, first sequence
		/// first. It returns null only when both are null; a single null side is treated as absent.
		/// </summary>
		public static PAC.PacSubfileLink[] ToSubfileLinkArray(this IEnumerable<GroupData> from1, IEnumerable<GroupData> from2)
		{
			if (from1 == null && from2 == null) return null;

			if (from1 == null)
				return from2.Select(o => o.ToPACType()).ToArray();
			else if (from2 == null)
				return from1.Select(o => o.ToPACType()).ToArray();
			else
				return from1.Concat<GroupData>(from2).Select(o => o.ToPACType()).ToArray();
		}
	}

	// ===========================================================

}
