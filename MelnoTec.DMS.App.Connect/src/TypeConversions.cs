/*
 * Translates values in both directions between the connection layer's types and the application
 * interface's types, through ToAppAPI and FromAppAPI extension overloads that the compiler picks
 * by argument type. Enum codes go through switch statements with a fallback default. Flag enums
 * are rebuilt bit by bit with HasFlag tests. Records are rebuilt by object initializers that call
 * the smaller converters for nested members such as locks, entry types, group data and
 * credentials. No state is kept between calls. Nested collections that are absent mostly stay
 * null, but several arguments and members are dereferenced without checks, so those must be
 * non-null.
 */
using System.Linq;
using MelnoTec.DMS.Connection;
using DmsConnTypes = MelnoTec.DMS.Connection.Types;
using DmsConnEntryLock = MelnoTec.DMS.Connection.EntryLock;

namespace MelnoTec.DMS.App.Connect
{
	/// <summary>
	/// Extension methods that convert connection-layer types to the public application interface
	/// types (ToAppAPI) and back (FromAppAPI); values are copied field by field, so a member added
	/// on either side is dropped until it is mapped here.
	/// </summary>
	internal static class TypeConversions
	{
		/// <summary>
		/// Codes are translated by name. A code without a case here, including any added later, is
		/// reported as InternalError.
		/// </summary>
		public static ExceptionErrorType ToAppAPI(this DmsConnTypes.RequestResultType type)
		{
			// The explicit InternalError case and the default return the same value. Every other
			// case maps a code to the application value of the same name; for example, the
			// connection NotLocked becomes ExceptionErrorType.NotLocked.
			switch(type)
			{
				case DmsConnTypes.RequestResultType.InternalError:					return ExceptionErrorType.InternalError;
				case DmsConnTypes.RequestResultType.InvalidParent:					return ExceptionErrorType.InvalidParent;
				case DmsConnTypes.RequestResultType.InvalidName:					return ExceptionErrorType.InvalidName;
				case DmsConnTypes.RequestResultType.InvalidId:						return ExceptionErrorType.InvalidId;
				case DmsConnTypes.RequestResultType.InvalidVersion:					return ExceptionErrorType.InvalidVersion;
				case DmsConnTypes.RequestResultType.FileExists:						return ExceptionErrorType.FileExists;
				case DmsConnTypes.RequestResultType.LinkExists:						return ExceptionErrorType.LinkExists;
				case DmsConnTypes.RequestResultType.FolderExists:					return ExceptionErrorType.FolderExists;
				case DmsConnTypes.RequestResultType.FieldExists:					return ExceptionErrorType.FieldExists;
				case DmsConnTypes.RequestResultType.FieldNotExists:					return ExceptionErrorType.FieldNotExists;
				case DmsConnTypes.RequestResultType.FieldGroupExists:				return ExceptionErrorType.FieldGroupExists;
				case DmsConnTypes.RequestResultType.VersionExists:					return ExceptionErrorType.VersionExists;
				case DmsConnTypes.RequestResultType.NotExists:						return ExceptionErrorType.NotExists;
				case DmsConnTypes.RequestResultType.FileIsArchived:					return ExceptionErrorType.FileIsArchived;
				case DmsConnTypes.RequestResultType.NotEmpty:						return ExceptionErrorType.NotEmpty;
				case DmsConnTypes.RequestResultType.ReadOnly:						return ExceptionErrorType.ReadOnly;
				case DmsConnTypes.RequestResultType.InvalidQuery:					return ExceptionErrorType.InvalidQuery;
				case DmsConnTypes.RequestResultType.FavoriteExists:					return ExceptionErrorType.FavoriteExists;
				case DmsConnTypes.RequestResultType.NotCreateFolder:				return ExceptionErrorType.NotCreateFolder;
				case DmsConnTypes.RequestResultType.NotCopyFile:					return ExceptionErrorType.NotCopyFile;
				case DmsConnTypes.RequestResultType.DataCorrupted:					return ExceptionErrorType.DataCorrupted;
				case DmsConnTypes.RequestResultType.AlreadyLocked:					return ExceptionErrorType.AlreadyLocked;
				case DmsConnTypes.RequestResultType.NotOwnLock:						return ExceptionErrorType.NotOwnLock;
				case DmsConnTypes.RequestResultType.NotLocked:						return ExceptionErrorType.NotLocked;
				case DmsConnTypes.RequestResultType.LockError:						return ExceptionErrorType.LockError;
				case DmsConnTypes.RequestResultType.PermissionDenied:				return ExceptionErrorType.PermissionDenied;
				case DmsConnTypes.RequestResultType.InvalidHomeDir:					return ExceptionErrorType.InvalidHomeDir;
				case DmsConnTypes.RequestResultType.DiscQuotaExceeded:				return ExceptionErrorType.DiscQuotaExceeded;
				case DmsConnTypes.RequestResultType.MaxNumUsersExceeded:			return ExceptionErrorType.MaxNumUsersExceeded;
				case DmsConnTypes.RequestResultType.MaxFileSizeExceeded:			return ExceptionErrorType.MaxFileSizeExceeded;
				case DmsConnTypes.RequestResultType.SearchTimeout:					return ExceptionErrorType.SearchTimeout;
				case DmsConnTypes.RequestResultType.InvalidFile:					return ExceptionErrorType.InvalidFile;
				case DmsConnTypes.RequestResultType.NotSupported:					return ExceptionErrorType.NotSupported;
				case DmsConnTypes.RequestResultType.InvalidRequest:					return ExceptionErrorType.InvalidRequest;
				case DmsConnTypes.RequestResultType.InvalidToken:					return ExceptionErrorType.InvalidToken;
				case DmsConnTypes.RequestResultType.MaxNumFieldsExceeded:			return ExceptionErrorType.MaxNumFieldsExceeded;
				case DmsConnTypes.RequestResultType.SecondFactorRequired:			return ExceptionErrorType.SecondFactorRequired;
				case DmsConnTypes.RequestResultType.InvalidData:					return ExceptionErrorType.InvalidData;
				default:															return ExceptionErrorType.InternalError;
			}
		}
		
		/// <summary>
		/// A result without a case here is reported as InternalError.
		/// </summary>
		public static LoginErrorType ToAppAPI(this DmsConnTypes.LoginResultType type)
		{
			// Each case keeps its name, so MaxSessionsExceededCanKill stays distinct from
			// MaxSessionsExceeded and a caller can still tell the two apart after conversion. The
			// explicit InternalError case and the default give the same value.
			switch(type)
			{
				case DmsConnTypes.LoginResultType.InvalidClientVersion:				return LoginErrorType.InvalidClientVersion;
				case DmsConnTypes.LoginResultType.InternalError:					return LoginErrorType.InternalError;
				case DmsConnTypes.LoginResultType.WrongUsernameOrPassword:			return LoginErrorType.WrongUsernameOrPassword;
				case DmsConnTypes.LoginResultType.PasswordExpired:					return LoginErrorType.PasswordExpired;
				case DmsConnTypes.LoginResultType.AccountDisabled:					return LoginErrorType.AccountDisabled;
				case DmsConnTypes.LoginResultType.LockedTemporarily:				return LoginErrorType.LockedTemporarily;
				case DmsConnTypes.LoginResultType.MustChangePassword:				return LoginErrorType.MustChangePassword;
				case DmsConnTypes.LoginResultType.ChangeTooSoon:					return LoginErrorType.ChangeTooSoon;
				case DmsConnTypes.LoginResultType.PasswordTooShort:					return LoginErrorType.PasswordTooShort;
				case DmsConnTypes.LoginResultType.PasswordTooLong:					return LoginErrorType.PasswordTooLong;
				case DmsConnTypes.LoginResultType.TooLessCharTypes:					return LoginErrorType.TooLessCharTypes;
				case DmsConnTypes.LoginResultType.ContainsUserData:					return LoginErrorType.ContainsUserData;
				case DmsConnTypes.LoginResultType.ContainsDictionaryWord:			return LoginErrorType.ContainsDictionaryWord;
				case DmsConnTypes.LoginResultType.RecentlyUsed:						return LoginErrorType.RecentlyUsed;
				case DmsConnTypes.LoginResultType.MaxSessionsExceeded:				return LoginErrorType.MaxSessionsExceeded;
				case DmsConnTypes.LoginResultType.MaxSessionsExceededCanKill:		return LoginErrorType.MaxSessionsExceededCanKill;
				case DmsConnTypes.LoginResultType.MaxSessionsPerUserExceeded:		return LoginErrorType.MaxSessionsPerUserExceeded;
				case DmsConnTypes.LoginResultType.MaxKnownUsersExceeded:			return LoginErrorType.MaxKnownUsersExceeded;
				case DmsConnTypes.LoginResultType.AccountExpired:					return LoginErrorType.AccountExpired;
				case DmsConnTypes.LoginResultType.PasswordChangeDenied:				return LoginErrorType.PasswordChangeDenied;
				case DmsConnTypes.LoginResultType.AuthentificationRequired:			return LoginErrorType.AuthentificationRequired;
				case DmsConnTypes.LoginResultType.InvalidCredentials:				return LoginErrorType.InvalidCredentials;
				case DmsConnTypes.LoginResultType.PermissionDenied:					return LoginErrorType.PermissionDenied;
				case DmsConnTypes.LoginResultType.ConnectFailed:					return LoginErrorType.ConnectFailed;
				case DmsConnTypes.LoginResultType.PerformingLogin:					return LoginErrorType.PerformingLogin;
				case DmsConnTypes.LoginResultType.InvalidFormat:					return LoginErrorType.InvalidFormat;
				case DmsConnTypes.LoginResultType.InvalidAPIKey:					return LoginErrorType.InvalidAPIKey;
				case DmsConnTypes.LoginResultType.InvalidAPIKeyChallenge:			return LoginErrorType.InvalidAPIKeyChallenge;
				case DmsConnTypes.LoginResultType.UnknownClientId:					return LoginErrorType.UnknownClientId;
				case DmsConnTypes.LoginResultType.InvalidClientId:					return LoginErrorType.InvalidClientId;
				case DmsConnTypes.LoginResultType.UnknownClientIdPrefix:			return LoginErrorType.UnknownClientIdPrefix;
				case DmsConnTypes.LoginResultType.CanCreateUser:					return LoginErrorType.CanCreateUser;
				case DmsConnTypes.LoginResultType.SecondFactorRequired:				return LoginErrorType.SecondFactorRequired;
				case DmsConnTypes.LoginResultType.InitSecondFactor:					return LoginErrorType.InitSecondFactor;
				case DmsConnTypes.LoginResultType.InvalidSecondFactor:				return LoginErrorType.InvalidSecondFactor;
				case DmsConnTypes.LoginResultType.UnsupportedServerVersion:         return LoginErrorType.UnsupportedServerVersion;
				default:															return LoginErrorType.InternalError;
			}
		}

		/// <summary>
		/// A parameter with no case, including a combination of values, maps to None, so only a
		/// single value passes through.
		/// </summary>
		public static DmsConnTypes.LoginParameter FromAppAPI(this LoginParameter type)
		{
			// Single values map by name; for example, TrustDevice becomes the connection
			// TrustDevice. Anything that reaches the default is handed to the connection layer as
			// None.
			switch(type)
			{
				case LoginParameter.KillOtherSessions:				return DmsConnTypes.LoginParameter.KillOtherSessions;
				case LoginParameter.ReadOnly:						return DmsConnTypes.LoginParameter.ReadOnly;
				case LoginParameter.PerformChallengeResponseLogin:	return DmsConnTypes.LoginParameter.PerformChallengeResponseLogin;
				case LoginParameter.SaveChallengeResponseLogin:		return DmsConnTypes.LoginParameter.SaveChallengeResponseLogin;
				case LoginParameter.DoRecovery:						return DmsConnTypes.LoginParameter.DoRecovery;
				case LoginParameter.IgnoreRecovery:					return DmsConnTypes.LoginParameter.IgnoreRecovery;
				case LoginParameter.PerformUpgrade:					return DmsConnTypes.LoginParameter.PerformUpgrade;
				case LoginParameter.TrustDevice:					return DmsConnTypes.LoginParameter.TrustDevice;
				default:											return DmsConnTypes.LoginParameter.None;
			}
		}
		
		/// <summary>
		/// Only Connected and Disconnected map directly. Every other state, including any added
		/// later, reports NoConnection.
		/// </summary>
		public static ConnectionStatus ToAppAPI(this DmsConnTypes.ConnectionStatus status)
		{
			// NotInitialized and DisconnectedInactivity collapse into NoConnection, so the
			// application side cannot tell a connection that was never set up from one closed for
			// inactivity. The three listed cases and the default return the same value.
			switch (status)
			{
				case DmsConnTypes.ConnectionStatus.Connected:
					return ConnectionStatus.Connected;

				case DmsConnTypes.ConnectionStatus.Disconnected:
					return ConnectionStatus.Disconnected;

				case DmsConnTypes.ConnectionStatus.NotInitialized:
				case DmsConnTypes.ConnectionStatus.NoConnection:
				case DmsConnTypes.ConnectionStatus.DisconnectedInactivity:
					return ConnectionStatus.NoConnection;

				default:
					return ConnectionStatus.NoConnection;
			}
		}
		
		/// <summary>
		/// Copies the name and the year, month and day counts unchanged. The counts are not
		/// combined or normalized, so 0 years and 14 months stays 0 and 14.
		/// </summary>
		public static ArchiveTimespan ToAppAPI(this DmsConnTypes.ArchiveTimespan ts)
		{
			return new ArchiveTimespan()
			{
				Name = ts.Name,
				Years = ts.Years,
				Months = ts.Months,
				Days = ts.Days
			};
		}

		/// <summary>
		/// ArchiveTimespans and Permissions are enumerated directly, so both must be non-null. Each
		/// timespan goes through the converter above, and the permissions are gathered into a new
		/// array in Infos. DefaultVersionIncrement and DisplayedVersionFields are assigned as they
		/// are.
		/// </summary>
		public static ConnectionConfiguration ToAppAPI(this DmsConnTypes.ConnectionConfiguration conf)
		{
			return new ConnectionConfiguration()
			{
				ArchiveTimespans = conf.ArchiveTimespans.Select(ts => ts.ToAppAPI()).ToArray(),
				DefaultVersionIncrement = conf.DefaultVersionIncrement,
				DisplayedVersionFields = conf.DisplayedVersionFields,
				Infos = conf.Permissions.ToArray()
			};
		}

		/// <summary>
		/// Each flag is tested and set one by one, so only the listed members carry over, whatever
		/// the numeric values behind the two enums. An input with none of them set gives Unknown.
		/// </summary>
		public static DmsConnTypes.FileSystemEntryType FromAppAPI(this FileSystemEntryType type)
		{
			// Starts from Unknown and ORs in one connection bit for each application bit that
			// tests true. For example, Folder|FileLink on input gives the connection
			// Folder|FileLink, and a bit with no test below is left out of the result.
			DmsConnTypes.FileSystemEntryType flags = DmsConnTypes.FileSystemEntryType.Unknown;

			// HasFlag is true only when every bit of the tested value is set, so a member defined
			// as a combination of bits matches only if all of its bits are present.
			if(type.HasFlag(FileSystemEntryType.Folder))
				flags |= DmsConnTypes.FileSystemEntryType.Folder;

			if(type.HasFlag(FileSystemEntryType.File))
				flags |= DmsConnTypes.FileSystemEntryType.File;

			if (type.HasFlag(FileSystemEntryType.FieldGroup))
				flags |= DmsConnTypes.FileSystemEntryType.FieldGroup;

			if (type.HasFlag(FileSystemEntryType.Field))
				flags |= DmsConnTypes.FileSystemEntryType.Field;

			if (type.HasFlag(FileSystemEntryType.DeletedField))
				flags |= DmsConnTypes.FileSystemEntryType.DeletedField;

			if (type.HasFlag(FileSystemEntryType.InternalField))
				flags |= DmsConnTypes.FileSystemEntryType.InternalField;

			if (type.HasFlag(FileSystemEntryType.FileLink))
				flags |= DmsConnTypes.FileSystemEntryType.FileLink;

			if (type.HasFlag(FileSystemEntryType.FolderLink))
				flags |= DmsConnTypes.FileSystemEntryType.FolderLink;

			if (type.HasFlag(FileSystemEntryType.Subfile))
				flags |= DmsConnTypes.FileSystemEntryType.Subfile;

			if (type.HasFlag(FileSystemEntryType.DeletedFile))
				flags |= DmsConnTypes.FileSystemEntryType.DeletedFile;

			return flags;
		}

		/// <summary>
		/// Mirror of FromAppAPI. Both lists must stay the same for a round trip to keep every flag.
		/// </summary>
		public static FileSystemEntryType ToAppAPI(this DmsConnTypes.FileSystemEntryType type)
		{
			// Same walk as FromAppAPI, in the opposite direction. A connection value of
			// File|Subfile gives the application File|Subfile, and any connection bit not tested
			// below is dropped.
			FileSystemEntryType flags = FileSystemEntryType.Unknown;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.Folder))
				flags |= FileSystemEntryType.Folder;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.File))
				flags |= FileSystemEntryType.File;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.FieldGroup))
				flags |= FileSystemEntryType.FieldGroup;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.Field))
				flags |= FileSystemEntryType.Field;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.DeletedField))
				flags |= FileSystemEntryType.DeletedField;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.InternalField))
				flags |= FileSystemEntryType.InternalField;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.FileLink))
				flags |= FileSystemEntryType.FileLink;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.FolderLink))
				flags |= FileSystemEntryType.FolderLink;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.Subfile))
				flags |= FileSystemEntryType.Subfile;

			if (type.HasFlag(DmsConnTypes.FileSystemEntryType.DeletedFile))
				flags |= FileSystemEntryType.DeletedFile;

			return flags;
		}

		/// <summary>
		/// Flags not listed here are dropped, and an input with none of them set gives None.
		/// </summary>
		public static LockFlags ToAppAPI(this DmsConnTypes.LockFlags flags)
		{
			// The four tests are independent, so their order does not matter. For example,
			// SessionLock|OwnLock gives the application SessionLock|OwnLock.
			LockFlags ret = LockFlags.None;

			if (flags.HasFlag(DmsConnTypes.LockFlags.SessionLock))
				ret |= LockFlags.SessionLock;

			if (flags.HasFlag(DmsConnTypes.LockFlags.PermanentLock))
				ret |= LockFlags.PermanentLock;

			if (flags.HasFlag(DmsConnTypes.LockFlags.OwnLock))
				ret |= LockFlags.OwnLock;

			if (flags.HasFlag(DmsConnTypes.LockFlags.SameUser))
				ret |= LockFlags.SameUser;


			return ret;
		}

		/// <summary>
		/// Despite the name, this converts connection-layer flags into application flags; ToAppAPI
		/// below does the reverse. Callers choose by argument type, so renaming either one changes
		/// which overload binds.
		/// </summary>
		public static SubfileFlags FromAppAPI(this DmsConnTypes.SubfileFlags flags)
		{
			// The connection FileAttachment becomes Attachement on the application side. All other
			// flags keep their names; for example, PdfDocument|ZUGFeRD gives PdfDocument|ZUGFeRD.
			SubfileFlags ret = SubfileFlags.None;

			if(flags.HasFlag(DmsConnTypes.SubfileFlags.HeadVersion))
				ret |= SubfileFlags.HeadVersion;

			if (flags.HasFlag(DmsConnTypes.SubfileFlags.LastestVersion))
				ret |= SubfileFlags.LastestVersion;

			if (flags.HasFlag(DmsConnTypes.SubfileFlags.PermissionDenied))
				ret |= SubfileFlags.PermissionDenied;

			if (flags.HasFlag(DmsConnTypes.SubfileFlags.FileAttachment))
				ret |= SubfileFlags.Attachement;


			if (flags.HasFlag(DmsConnTypes.SubfileFlags.SyncedToWorkingCopy))
				ret |= SubfileFlags.SyncedToWorkingCopy;


			if (flags.HasFlag(DmsConnTypes.SubfileFlags.PdfDocument))
				ret |= SubfileFlags.PdfDocument;

			if (flags.HasFlag(DmsConnTypes.SubfileFlags.EInvoicePreview))
				ret |= SubfileFlags.EInvoicePreview;

			if (flags.HasFlag(DmsConnTypes.SubfileFlags.EInvoiceValidation))
				ret |= SubfileFlags.EInvoiceValidation;

			if (flags.HasFlag(DmsConnTypes.SubfileFlags.EInvoiceValidationData))
				ret |= SubfileFlags.EInvoiceValidationData;


			if (flags.HasFlag(DmsConnTypes.SubfileFlags.ZUGFeRD))
				ret |= SubfileFlags.ZUGFeRD;


			return ret;
		}

		/// <summary>
		/// Converts application flags into connection-layer flags. Keep the flag list the same as
		/// in the method above, or a round trip loses bits.
		/// </summary>
		public static DmsConnTypes.SubfileFlags ToAppAPI(this SubfileFlags flags)
		{
			// Attachement becomes FileAttachment, and the other nine tested flags keep their
			// names. An input with none of the ten set gives None.
			DmsConnTypes.SubfileFlags ret = DmsConnTypes.SubfileFlags.None;

			if (flags.HasFlag(SubfileFlags.HeadVersion))
				ret |= DmsConnTypes.SubfileFlags.HeadVersion;

			if (flags.HasFlag(SubfileFlags.LastestVersion))
				ret |= DmsConnTypes.SubfileFlags.LastestVersion;

			if (flags.HasFlag(SubfileFlags.PermissionDenied))
				ret |= DmsConnTypes.SubfileFlags.PermissionDenied;

			if (flags.HasFlag(SubfileFlags.Attachement))
				ret |= DmsConnTypes.SubfileFlags.FileAttachment;


			if (flags.HasFlag(SubfileFlags.SyncedToWorkingCopy))
				ret |= DmsConnTypes.SubfileFlags.SyncedToWorkingCopy;


			if (flags.HasFlag(SubfileFlags.PdfDocument))
				ret |= DmsConnTypes.SubfileFlags.PdfDocument;

			if (flags.HasFlag(SubfileFlags.EInvoicePreview))
				ret |= DmsConnTypes.SubfileFlags.EInvoicePreview;

			if (flags.HasFlag(SubfileFlags.EInvoiceValidation))
				ret |= DmsConnTypes.SubfileFlags.EInvoiceValidation;

			if (flags.HasFlag(SubfileFlags.EInvoiceValidationData))
				ret |= DmsConnTypes.SubfileFlags.EInvoiceValidationData;


			if (flags.HasFlag(SubfileFlags.ZUGFeRD))
				ret |= DmsConnTypes.SubfileFlags.ZUGFeRD;


			return ret;
		}

		/// <summary>
		/// The owner, group, id and timestamp are copied as they are. Flags is rebuilt through the
		/// LockFlags mapping, so lock bits without a test there do not reach the application.
		/// </summary>
		public static LockInfo ToAppAPI(this DmsConnTypes.LockInfo li)
		{
			return new LockInfo()
			{
				LockedBy = li.LockedBy,
				LockGroup = li.LockGroup,
				LockId = li.LockId,
				LockTimestamp = li.LockTimestamp,
				Flags = li.Flags.ToAppAPI()
			};
		}
		
		/// <summary>
		/// An entry without a lock gets a null Lock instead of an exception. Type goes through the
		/// flag mapping, while Id, Parent and LinkTo are copied unchanged, so link targets keep the
		/// connection layer's ids.
		/// </summary>
		public static FileSystemEntry ToAppAPI(this DmsConnTypes.FileSystemEntry fse)
		{
			return new FileSystemEntry()
			{
				Id = fse.Id,
				Lock = fse.Lock?.ToAppAPI(),
				Name = fse.Name,
				Parent = fse.Parent,
				Type = fse.Type.ToAppAPI(),
				NumChildren = fse.NumChildren,
				NumContainers = fse.NumContainers,
				LinkTo = fse.LinkTo
			};
		}

		public static EntriesResult ToAppAPI(this DmsConnTypes.EntriesResult er)
		{
			// A null result maps to null. Entries itself must not be null, while Credentials may
			// be.
			if (er == null) return null;

			// Every entry goes through the FileSystemEntry conversion, which reads the entry's
			// members, so Entries must not contain null elements. Credentials go element by
			// element through the Credential conversion.
			return new EntriesResult()
			{
				Entries = er.Entries.Select(e => e.ToAppAPI()).ToArray(),
				Credentials = er.Credentials?.Select(cr => cr.ToAppAPI()).ToArray()
			};
		}

		/// <summary>
		/// Wraps the connection lock so that disposing the application EntryLock disposes the
		/// underlying lock. A null lock maps to null.
		/// </summary>
		public static EntryLock ToAppAPI(this DmsConnEntryLock el)
		{
			if (el == null) return null;

			// Creating the wrapper disposes nothing. The captured delegate calls Dispose on the
			// connection lock only when it is invoked.
			return new EntryLock(() => el.Dispose());
		}

		public static FolderInfo ToAppAPI(this DmsConnTypes.FolderInfo fi)
		{
			// Fields stays null when the source has none. For each field, KeepValue is the inverse
			// of the AlwaysCopy flag and Optional mirrors the Optional flag: AlwaysCopy|Optional
			// gives KeepValue false and Optional true, and None gives KeepValue true and Optional
			// false. GuidPath must be non-null. It is split on backslashes with empty pieces
			// removed, so \a\b\ gives the two elements a and b.
			return new FolderInfo()
			{
				Id = fi.Id,
				Name = fi.Name,
				Created = fi.Created,
				CreatedBy = fi.CreatedBy,
				CreatedOnBehalfOf = fi.CreatedOnBehalfOf,
				Modified = fi.Modified,
				ModifiedBy = fi.ModifiedBy,
				ModifiedOnBehalfOf = fi.ModifiedOnBehalfOf,
				Fields = fi.Fields?.Select(fs => new FolderField()
				{
					FieldId = fs.FieldId,
					DefaultValue = fs.DefaultValue,
					KeepValue = !fs.Flags.HasFlag(DmsConnTypes.FieldFlags.AlwaysCopy),
					Optional = fs.Flags.HasFlag(DmsConnTypes.FieldFlags.Optional)
				}).ToArray(),
				Path = fi.Path,
				GuidPath = fi.GuidPath.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries)
			};
		}

		public static DmsConnTypes.FolderInfo FromAppAPI(this FolderInfo fi)
		{
			// Path and GuidPath are not set here, so the connection FolderInfo keeps their
			// defaults. The remaining members are copied one to one.
			DmsConnTypes.FolderInfo fiRet = new DmsConnTypes.FolderInfo()
			{
				Id = fi.Id,
				Name = fi.Name,
				Created = fi.Created,
				CreatedBy = fi.CreatedBy,
				CreatedOnBehalfOf = fi.CreatedOnBehalfOf,
				Modified = fi.Modified,
				ModifiedBy = fi.ModifiedBy,
				ModifiedOnBehalfOf = fi.ModifiedOnBehalfOf

			};

			// A null Fields stays null on the result rather than becoming an empty array.
			if(fi.Fields != null)
			{
				// Position records each field's index in the array, so the order of Fields is the
				// order sent to the connection layer.
				fiRet.Fields = new DmsConnTypes.FolderField[fi.Fields.Length];

				// Worked example: fields A and B, where A has KeepValue false and Optional true,
				// and B has KeepValue true and Optional false. A becomes Position 0 with
				// AlwaysCopy|Optional, and B becomes Position 1 with None. Both get FolderId set
				// to the folder's Id.
				for (int i = 0; i < fi.Fields.Length; ++i)
				{
					// Each connection field is new and starts at Flags None. The OR assignments
					// below rely on that starting value, so only those two bits can appear.
					fiRet.Fields[i] = new DmsConnTypes.FolderField();							
					fiRet.Fields[i].FolderId = fi.Id;
					fiRet.Fields[i].Position = i;
					fiRet.Fields[i].FieldId = fi.Fields[i].FieldId;
					fiRet.Fields[i].DefaultValue = fi.Fields[i].DefaultValue;
					fiRet.Fields[i].Flags = DmsConnTypes.FieldFlags.None;

					// Inverse of the read side: KeepValue false sets AlwaysCopy.
					if (!fi.Fields[i].KeepValue)
						fiRet.Fields[i].Flags |= DmsConnTypes.FieldFlags.AlwaysCopy;
					
					if (fi.Fields[i].Optional)
						fiRet.Fields[i].Flags |= DmsConnTypes.FieldFlags.Optional;
				}
			}

			return fiRet;
		}

		public static FileDataInfo ToAppAPI(this DmsConnTypes.FileDataInfo fi)
		{
			// Most members are copied one to one, and AdditionalInformation is stored as
			// AdditionalInformationen. GuidPath must be non-null and is split on backslashes with
			// empty pieces dropped. Each FieldData keeps only FieldId and Data, leaving out the
			// source field's FileId, Version and Flags. FieldData, GroupData and AttachmentData
			// stay null when the source has none, and GroupData goes through the private converter
			// below.
			return new FileDataInfo()
			{
				Id = fi.Id,
				Name = fi.Name,
				Imported = fi.Imported,
				ImportedBy = fi.ImportedBy,

				Created = fi.Created,
				CreatedBy = fi.CreatedBy,
				CreatedOnBehalfOf = fi.CreatedOnBehalfOf,

				Modified = fi.Modified,
				ModifiedBy = fi.ModifiedBy,
				ModifiedOnBehalfOf = fi.ModifiedOnBehalfOf,

				Archived = fi.Archived,
				ArchivedBy = fi.ArchivedBy,
				ArchivedOnBehalfOf = fi.ArchivedOnBehalfOf, 
				
				ExpirationDate = fi.ExpirationDate,

				Hash = fi.Hash,
				Size = fi.Size,

				OnLastVersion = fi.OnLastVersion,
				MaxVersion = fi.MaxVersion,

				Path = fi.Path,

				AdditionalInformationen = fi.AdditionalInformation,
				
				GuidPath = fi.GuidPath.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries),
				FieldData = fi.FieldData?.Select(v => new FieldData() { FieldId = v.FieldId, Data = v.Data }).ToArray(),
				GroupData = fi.GroupData?.Select(v => v.ToAppAPI()).ToArray(),

				AttachmentData = fi.AttachmentData?.Select(v => v.ToAppAPI()).ToArray()
			};
		}

		/// <summary>
		/// The remaining members are copied back one to one. GroupData uses the private converter
		/// below, AttachmentData elements go through the FromAppAPI overload for their type, and
		/// each collection stays null when the source is null.
		/// </summary>
		public static DmsConnTypes.FileDataInfo FromAppAPI(this FileDataInfo fi)
		{
			// MaxVersion, Path, GuidPath and AdditionalInformationen are not copied back to the
			// connection type, so they come out at their defaults.
			return new DmsConnTypes.FileDataInfo()
			{
				Id = fi.Id,
				Name = fi.Name,
				Imported = fi.Imported,
				ImportedBy = fi.ImportedBy,

				Created = fi.Created,
				CreatedBy = fi.CreatedBy,
				CreatedOnBehalfOf = fi.CreatedOnBehalfOf,

				Modified = fi.Modified,
				ModifiedBy = fi.ModifiedBy,
				ModifiedOnBehalfOf = fi.ModifiedOnBehalfOf,

				Archived = fi.Archived,
				ArchivedBy = fi.ArchivedBy,
				ArchivedOnBehalfOf = fi.ArchivedOnBehalfOf,

				ExpirationDate = fi.ExpirationDate,

				Hash = fi.Hash,
				Size = fi.Size,

				OnLastVersion = fi.OnLastVersion,

				FieldData = fi.FieldData?.Select(field =>
				{
					// Every field is stamped with version "1" whatever the file's actual version
					// is, and Flags is always cleared to 0.
					return new DmsConnTypes.FieldData()
					{
						FileId = fi.Id,
						Flags = DmsConnTypes.FieldDataFlags.None,
						Version = "1",
						FieldId = field.FieldId,
						Data = field.Data
					};
				}).ToArray(),

				GroupData = fi.GroupData?.Select(v => v.FromAppAPI()).ToArray(),
				AttachmentData = fi.AttachmentData?.Select(v => v.FromAppAPI()).ToArray()
			};
		}
		
		/// <summary>
		/// GroupData flags go through the SubfileFlags methods, whose names run the other way
		/// round: this call turns application flags into connection flags.
		/// </summary>
		private static DmsConnTypes.GroupData FromAppAPI(this GroupData gd)
		{
			// Flags is the only member translated, so an application Attachement bit arrives as
			// FileAttachment. Deletion data, ids, versions and LastName are copied as they are.
			return new DmsConnTypes.GroupData()
			{
				Deleted = gd.Deleted,
				DeletedBy = gd.DeletedBy,
				DeletedOnBehalfOf = gd.DeletedOnBehalfOf,
				FileId = gd.FileId,
				Version = gd.Version,
				LastName = gd.LastName,
				SubfileId = gd.SubfileId,
				SubfileVersion = gd.SubfileVersion,
				Flags = gd.Flags.ToAppAPI()
			};
		}

		/// <summary>
		/// This call turns connection flags into application flags, again through the oppositely
		/// named SubfileFlags method.
		/// </summary>
		private static GroupData ToAppAPI(this DmsConnTypes.GroupData gd)
		{
			// Mirror of the method above: a connection FileAttachment bit comes back as
			// Attachement, and the other members are copied unchanged. A round trip through both
			// methods therefore keeps every flag the SubfileFlags methods test.
			return new GroupData()
			{
				Deleted = gd.Deleted,
				DeletedBy = gd.DeletedBy,
				DeletedOnBehalfOf = gd.DeletedOnBehalfOf,
				FileId = gd.FileId,
				Version = gd.Version,
				LastName = gd.LastName,
				SubfileId = gd.SubfileId,
				SubfileVersion = gd.SubfileVersion,
				Flags = gd.Flags.FromAppAPI()
			};
		}

		public static VersionInfo ToAppAPI(this DmsConnTypes.VersionInfo fi)
		{
			// Each scalar member is copied unchanged, and FieldData is filled in below.
			var infoRet = new VersionInfo()
			{
				Id = fi.Id,
				Version = fi.Version,
				Imported = fi.Imported,
				ImportedBy = fi.ImportedBy,

				Created = fi.Created,
				CreatedBy = fi.CreatedBy,

				Hash = fi.Hash,
				Size = fi.Size,
			};

			// FieldData stays null when the source has none; an empty array stays empty, so
			// callers can tell "not loaded" from "no fields".
			infoRet.FieldData = fi.FieldData?.Select(v => new FieldData() { FieldId = v.FieldId, Data = v.Data }).ToArray();

			return infoRet;
		}

		public static DmsConnTypes.VersionInfo FromAppAPI(this VersionInfo fi)
		{

			// FieldData is null when the source has none. For example, an application VersionInfo
			// with Version "3" yields FieldData entries that all carry "3", whereas the
			// FileDataInfo conversion above stamps them "1".
			return new DmsConnTypes.VersionInfo()
			{
				Id = fi.Id,
				Version = fi.Version,
				Imported = fi.Imported,
				ImportedBy = fi.ImportedBy,

				Created = fi.Created,
				CreatedBy = fi.CreatedBy,

				Hash = fi.Hash,
				Size = fi.Size,

				FieldData = fi.FieldData?.Select(field =>
				{
					// Each field takes the file id and version of the enclosing VersionInfo, so
					// every FieldData in the result belongs to that one version.
					return new DmsConnTypes.FieldData()
					{
						FileId = fi.Id,
						Flags = DmsConnTypes.FieldDataFlags.None,
						Version = fi.Version,
						FieldId = field.FieldId,
						Data = field.Data
					};
				}).ToArray()
			};
		}

		public static DmsConnTypes.FieldData FromAppAPI(this FieldData fd, string fileId, string version)
		{
			// The caller supplies the file id and version, because only FieldId and Data are read
			// from the application FieldData. Flags gets the zero value of the flags enum. For
			// example, fd.FromAppAPI(id, "2") gives a field bound to version "2" of that file.
			return new DmsConnTypes.FieldData()
			{
				FileId = fileId,
				Version = version,
				FieldId = fd.FieldId,
				Data = fd.Data,
				Flags = 0
			};
		}

		

		public static MetaField ToAppAPI(this DmsConnTypes.MetaField field)
		{
			// Copies six members. Type and Config are assigned without conversion, so both sides
			// must use compatible types for them.
			return new MetaField()
			{
				Id = field.Id,
				Name = field.Name,
				Type = field.Type,
				Config = field.Config,
				ReadOnly = field.ReadOnly,
				ConfigReadOnly = field.ConfigReadOnly
			};
		}

		public static DmsConnTypes.MetaField FromAppAPI(this MetaField field)
		{
			// Inverse of the method above with the same six members. ReadOnly and ConfigReadOnly
			// pass through unchanged.
			return new DmsConnTypes.MetaField()
			{
				Id = field.Id,
				Name = field.Name,
				Type = field.Type,
				Config = field.Config,
				ReadOnly = field.ReadOnly,
				ConfigReadOnly = field.ConfigReadOnly
			};
		}

		/// <summary>
		/// Each Versions entry is unwrapped to its Version before conversion, so any other members
		/// of the entry are left behind.
		/// </summary>
		public static SearchFileResult ToAppAPI(this DmsConnTypes.SearchFileResult result)
		{
			// A null result, or a null File, gives a SearchFileResult whose File is null rather
			// than an exception; a null Versions list gives null Versions, and an entry whose
			// Version is null yields a null element in the array.
			return new SearchFileResult() { File = result?.File?.ToAppAPI(), Versions = result?.Versions?.Select(v => v.Version?.ToAppAPI()).ToArray() };
		}

		/// <summary>
		/// Rights and object types keep the connection layer's numbers, so they convert by value.
		/// </summary>
		public static Credential ToAppAPI(this DmsConnTypes.Credential credential) => (Credential)credential;

		/// <summary>
		/// A null array gives null, and each element goes through the single Credential conversion
		/// above.
		/// </summary>
		public static Credential[] ToAppAPI(this DmsConnTypes.Credential[] credentials) => credentials?.Select(c => c.ToAppAPI()).ToArray();

		/// <summary>
		/// Casts each application Credential back to the connection type. A null array gives null.
		/// </summary>
		public static DmsConnTypes.Credential[] FromAppAPI(this Credential[] credentials) => credentials?.Select(c => (DmsConnTypes.Credential)c).ToArray();

		/// <summary>
		/// Unlike the Credential array overloads, this has no null check, so types must be
		/// non-null. Each value is cast by its number.
		/// </summary>
		public static DmsConnTypes.CredObjectType[] FromAppAPI(this CredObjectType[] types) => types.Select(t => (DmsConnTypes.CredObjectType)t).ToArray();

		public static CredObject ToAppAPI(this DmsConnTypes.CredObject o)
		{
			// A null object maps to null, which also lets CredRule pass a missing Object through.
			if (o == null) return null;

			// Type is cast by number between the two CredObjectType enums, so even a value with no
			// named member on the application side keeps its number.
			return new CredObject()
			{
				Id = o.Id,
				Type = (CredObjectType)o.Type,
				Name = o.Name,
				Description = o.Description,
				Login = o.Login,
				SourceName = o.SourceName,
				SourceDisplayName = o.SourceDisplayName
			};
		}

		public static DmsConnTypes.CredObject FromAppAPI(this CredObject o)
		{
			// Same null rule and numeric Type cast as the ToAppAPI above.
			if (o == null) return null;

			return new DmsConnTypes.CredObject()
			{
				Id = o.Id,
				Type = (DmsConnTypes.CredObjectType)o.Type,
				Name = o.Name,
				Description = o.Description,
				Login = o.Login,
				SourceName = o.SourceName,
				SourceDisplayName = o.SourceDisplayName
			};
		}

		public static CredRule ToAppAPI(this DmsConnTypes.CredRule rule)
		{
			// The rule itself must be non-null. Object goes through the null-tolerant CredObject
			// conversion, and Allowed and Denied go through the Credential conversions above.
			return new CredRule()
			{
				ResourceId = rule.ResourceId,
				Object = rule.Object.ToAppAPI(),
				Allowed = rule.Allowed.ToAppAPI(),
				Denied = rule.Denied.ToAppAPI(),
				Inherited = rule.Inherited,
				Inheritable = rule.Inheritable,
				SourceName = rule.SourceName,
				SourceDisplayName = rule.SourceDisplayName
			};
		}

		public static DmsConnTypes.CredRule FromAppAPI(this CredRule rule)
		{
			// Mirror of ToAppAPI. Inherited, Inheritable and the source names are copied unchanged
			// in both directions.
			return new DmsConnTypes.CredRule()
			{
				ResourceId = rule.ResourceId,
				Object = rule.Object.FromAppAPI(),
				Allowed = rule.Allowed.FromAppAPI(),
				Denied = rule.Denied.FromAppAPI(),
				Inherited = rule.Inherited,
				Inheritable = rule.Inheritable,
				SourceName = rule.SourceName,
				SourceDisplayName = rule.SourceDisplayName
			};
		}

		/// <summary>
		/// A null array gives null, and each id is rebuilt from its Id, SourceName and
		/// SourceDisplayName.
		/// </summary>
		private static UserManagementCustomId[] ToAppAPI(this DmsConnTypes.UserManagementCustomId[] ids) =>
			ids?.Select(c => new UserManagementCustomId() { Id = c.Id, SourceName = c.SourceName, SourceDisplayName = c.SourceDisplayName }).ToArray();

		/// <summary>
		/// Reverse of the overload above, with the same three members and the same null rule.
		/// </summary>
		private static DmsConnTypes.UserManagementCustomId[] FromAppAPI(this UserManagementCustomId[] ids) =>
			ids?.Select(c => new DmsConnTypes.UserManagementCustomId() { Id = c.Id, SourceName = c.SourceName, SourceDisplayName = c.SourceDisplayName }).ToArray();

		public static UserManagementUser ToAppAPI(this DmsConnTypes.UserManagementUser u)
		{
			// CustomIds is the only member translated, through the private array overload, so a
			// null list stays null. ParentGroups, EntityAttributes and the rest are assigned as
			// they are, Password and HasPassword included.
			return new UserManagementUser()
			{
				Name = u.Name,
				Id = u.Id,
				ParentGroups = u.ParentGroups,
				Description = u.Description,
				EntityAttributes = u.EntityAttributes,
				CustomIds = u.CustomIds.ToAppAPI(),
				Forename = u.Forename,
				Surname = u.Surname,
				DisplayName = u.DisplayName,
				PasswordPolicyName = u.PasswordPolicyName,
				Enabled = u.Enabled,
				PasswordChangeForced = u.PasswordChangeForced,
				PasswordChangeDenied = u.PasswordChangeDenied,
				Expires = u.Expires,
				Password = u.Password,
				HasPassword = u.HasPassword,
				Locked = u.Locked
			};
		}

		public static DmsConnTypes.UserManagementUser FromAppAPI(this UserManagementUser u)
		{
			// Same member list as ToAppAPI, so a user read and written back keeps every member
			// listed here. CustomIds is the only member rebuilt.
			return new DmsConnTypes.UserManagementUser()
			{
				Name = u.Name,
				Id = u.Id,
				ParentGroups = u.ParentGroups,
				Description = u.Description,
				EntityAttributes = u.EntityAttributes,
				CustomIds = u.CustomIds.FromAppAPI(),
				Forename = u.Forename,
				Surname = u.Surname,
				DisplayName = u.DisplayName,
				PasswordPolicyName = u.PasswordPolicyName,
				Enabled = u.Enabled,
				PasswordChangeForced = u.PasswordChangeForced,
				PasswordChangeDenied = u.PasswordChangeDenied,
				Expires = u.Expires,
				Password = u.Password,
				HasPassword = u.HasPassword,
				Locked = u.Locked
			};
		}

		public static UserManagementGroup ToAppAPI(this DmsConnTypes.UserManagementGroup g)
		{
			// Besides the members shared with users, groups carry ChildUsers and ChildGroups. Only
			// CustomIds is converted; the lists are assigned as they are.
			return new UserManagementGroup()
			{
				Name = g.Name,
				Id = g.Id,
				ParentGroups = g.ParentGroups,
				Description = g.Description,
				EntityAttributes = g.EntityAttributes,
				CustomIds = g.CustomIds.ToAppAPI(),
				ChildUsers = g.ChildUsers,
				ChildGroups = g.ChildGroups
			};
		}

		public static DmsConnTypes.UserManagementGroup FromAppAPI(this UserManagementGroup g)
		{
			// Inverse of the group conversion above, with the same eight members.
			return new DmsConnTypes.UserManagementGroup()
			{
				Name = g.Name,
				Id = g.Id,
				ParentGroups = g.ParentGroups,
				Description = g.Description,
				EntityAttributes = g.EntityAttributes,
				CustomIds = g.CustomIds.FromAppAPI(),
				ChildUsers = g.ChildUsers,
				ChildGroups = g.ChildGroups
			};
		}

		public static UserManagementPasswordPolicy ToAppAPI(this DmsConnTypes.UserManagementPasswordPolicy p)
		{
			// All thirteen policy settings are copied unchanged. None is validated or clamped, so
			// a MinLength above MaxLength passes through as given.
			return new UserManagementPasswordPolicy()
			{
				Name = p.Name,
				Description = p.Description,
				MaxLength = p.MaxLength,
				MinLength = p.MinLength,
				MaxLifetime = p.MaxLifetime,
				MinLifetime = p.MinLifetime,
				CompareLastPasswords = p.CompareLastPasswords,
				CompareUserDataLenth = p.CompareUserDataLenth,
				LockoutDuration = p.LockoutDuration,
				LockoutObservationWindow = p.LockoutObservationWindow,
				MaxFailedAttemps = p.MaxFailedAttemps,
				MinCharTypes = p.MinCharTypes,
				CompareDictionaryLength = p.CompareDictionaryLength
			};
		}
	}
}
