/*
 * Extension methods that turn ERP enum values into data for the UI: labels built from resource
 * keys passed to tr(), icon resource names, CLR column types, and the configuration model types
 * for each data type. GetTypeInformation builds its lookup table in a static dictionary on its
 * first call and reuses it on later calls. The pivot helpers read JSON from a view's extended or
 * user configuration. If input is missing or parsing fails, they return null instead of throwing
 * and log any exception. A virtual group can also be converted into a credential object of group
 * type.
 */
using System;
using System.Collections.Generic;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json.Linq;
using DataImportType = MelnoTec.ERP.DataImportType;

namespace MelnoTec.DMS.ClientPlugin.ERP;

internal static class TypeHelpers
{
	/// <summary>
	/// Cache filled by GetTypeInformation on its first call; null means it has not been built yet,
	/// and once built it is shared by all callers.
	/// </summary>
	private static Dictionary<ERPDataType, TypeInformation> _typeInformation = null;

	/// <summary>
	/// Maps each import mode to a resource key passed through tr(); any value not listed falls back
	/// to its enum name via ToString().
	/// </summary>
	public static string GetDisplayName(this DataImportType type)
	{
		return type switch
		{
			DataImportType.None => "MgmtBlobDataImportType.None".tr(), 
			DataImportType.ImportAll => "MgmtBlobDataImportType.ImportAll".tr(), 
			DataImportType.ImportNew => "MgmtBlobDataImportType.ImportNew".tr(), 
			DataImportType.Initial => "MgmtBlobDataImportType.Initial".tr(), 
			_ => type.ToString(), 
		};
	}

	/// <summary>
	/// Same key-per-value pattern for field data types; TextLine has no case here, so it shows its
	/// raw enum name.
	/// </summary>
	public static string GetDisplayName(this ERPDataType type)
	{
		return type switch
		{
			ERPDataType.Counter => "ERPDataType.Counter".tr(), 
			ERPDataType.Date => "MgmtFieldDataType.DateType".tr(), 
			ERPDataType.Time => "MgmtFieldDataType.TimeType".tr(), 
			ERPDataType.DateTime => "MgmtFieldDataType.DateTimeType".tr(), 
			ERPDataType.DateInfomation => "MgmtFieldDataType.DateInformationType".tr(), 
			ERPDataType.Memo => "MgmtFieldDataType.MemoType".tr(), 
			ERPDataType.Decimal => "MgmtFieldDataType.DecimalType".tr(), 
			ERPDataType.Document => "MgmtFieldDataType.DocumentType".tr(), 
			ERPDataType.Directory => "MgmtFieldDataType.DirectoryType".tr(), 
			ERPDataType.Enum => "MgmtFieldDataType.EnumType".tr(), 
			ERPDataType.Expression => "MgmtFieldDataType.ExpressionType".tr(), 
			ERPDataType.Int => "MgmtFieldDataType.IntegerType".tr(), 
			ERPDataType.String => "MgmtFieldDataType.TextType".tr(), 
			ERPDataType.RefCol => "MgmtFieldDataType.ReferenceType".tr(), 
			ERPDataType.ExtensionManaged => "MgmtFieldDataType.ExternalReferenceType".tr(), 
			ERPDataType.MailDocument => "MgmtFieldDataType.MailDocumentType".tr(), 
			ERPDataType.TelephoneNumber => "MgmtFieldDataType.TelephoneType".tr(), 
			ERPDataType.Boolean => "MgmtFieldDataType.BooleanType".tr(), 
			_ => type.ToString(), 
		};
	}

	/// <summary>
	/// Several types share one icon, for example Int and Decimal both give "IconERPSum". Types
	/// without a case, such as TextLine, get an empty string, so callers must cope with no icon
	/// name.
	/// </summary>
	public static string GetIconName(this ERPDataType type)
	{
		switch (type)
		{
		case ERPDataType.String:
			return "IconERPReference";
		case ERPDataType.Int:
			return "IconERPSum";
		case ERPDataType.Decimal:
			return "IconERPSum";
		case ERPDataType.Date:
			return "IconERPEmail";
		case ERPDataType.DateTime:
			return "IconERPEmail";
		case ERPDataType.Time:
			return "IconERPEmail";
		case ERPDataType.Boolean:
			return "IconERPEmail";
		case ERPDataType.RefCol:
			return "IconERPModel";
		case ERPDataType.Document:
			return "IconERPData";
		case ERPDataType.Expression:
			return "IconERPNumber";
		case ERPDataType.Counter:
			return "IconERPText";
		case ERPDataType.DateInfomation:
			return "IconERPTitle";
		case ERPDataType.Memo:
			return "IconERPMemo";
		case ERPDataType.Enum:
			return "IconERPSubtitle";
		case ERPDataType.Directory:
			return "IconERPIntro";
		case ERPDataType.ExtensionManaged:
			return "IconERPOrgUnit";
		case ERPDataType.MailDocument:
			return "IconERPTimeEntry";
		case ERPDataType.TelephoneNumber:
			return "IconERPPhone";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Storage types map to resource keys passed through tr(); unlisted values fall back to the
	/// enum name.
	/// </summary>
	public static string GetDisplayName(this ERPStorageType type)
	{
		return type switch
		{
			ERPStorageType.Original => "ERPStorageType.Original".tr(), 
			ERPStorageType.Processed => "ERPDataType.String".tr(), 
			ERPStorageType.OCR => "MgmtFieldDataType.IntegerType".tr(), 
			ERPStorageType.Thumb => "MgmtFieldDataType.DateTimeType".tr(), 
			ERPStorageType.Scan => "MgmtFieldDataType.DecimalType".tr(), 
			ERPStorageType.Import => "MgmtFieldDataType.BooleanType".tr(), 
			ERPStorageType.Import_Unrecognized => "MgmtImport.Import_Unrecognized".tr(), 
			_ => type.ToString(), 
		};
	}

	/// <summary>
	/// Conflict labels for the database side; values outside the four listed fall back to the enum
	/// name.
	/// </summary>
	public static string GetDisplayName(this MgmtImportDBConflictType type)
	{
		return type switch
		{
			MgmtImportDBConflictType.None => "MgmtImport.BlobConflict_none".tr(), 
			MgmtImportDBConflictType.DatabaseAndFile => "MgmtImport.BlobConflict_none".tr(), 
			MgmtImportDBConflictType.DatabaseOnly => "MgmtImport.BlobConflict_db".tr(), 
			MgmtImportDBConflictType.FileOnly => "MgmtImport.BlobConflict_file".tr(), 
			_ => type.ToString(), 
		};
	}

	/// <summary>
	/// Conflict labels for the file side, with the same enum-name fallback for unlisted values.
	/// </summary>
	public static string GetDisplayName(this MgmtImportFileConflictType type)
	{
		return type switch
		{
			MgmtImportFileConflictType.None => "MgmtImport.BlobConflict_none".tr(), 
			MgmtImportFileConflictType.File => "MgmtImport.BlobConflict_file".tr(), 
			MgmtImportFileConflictType.Directory => "MgmtImport.BlobConflict_db".tr(), 
			_ => type.ToString(), 
		};
	}

	/// <summary>
	/// Returns the model types used to configure a column of this data type and, for some types,
	/// its dialog.
	/// </summary>
	public static TypeInformation GetTypeInformation(this ERPDataType type)
	{
		// Builds the table only once; later calls skip straight to the lookup.
		if (_typeInformation == null)
		{
			_typeInformation = new Dictionary<ERPDataType, TypeInformation>();
			_typeInformation[ERPDataType.String] = new TypeInformation();
			_typeInformation[ERPDataType.String].ColumnConfigModelType = typeof(TextConfigModel);
			_typeInformation[ERPDataType.TextLine] = new TypeInformation();
			_typeInformation[ERPDataType.TextLine].ColumnConfigModelType = typeof(TextLineConfigModel);
			_typeInformation[ERPDataType.Date] = new TypeInformation();
			_typeInformation[ERPDataType.Date].ColumnConfigModelType = typeof(DateConfigModel);
			_typeInformation[ERPDataType.DateTime] = new TypeInformation();
			_typeInformation[ERPDataType.DateTime].ColumnConfigModelType = typeof(DateTimeConfigModel);
			_typeInformation[ERPDataType.Time] = new TypeInformation();
			_typeInformation[ERPDataType.Time].ColumnConfigModelType = typeof(TimeConfigModel);
			_typeInformation[ERPDataType.Int] = new TypeInformation();
			_typeInformation[ERPDataType.Int].ColumnConfigModelType = typeof(IntConfigModel);
			_typeInformation[ERPDataType.Decimal] = new TypeInformation();
			_typeInformation[ERPDataType.Decimal].ColumnConfigModelType = typeof(DecimalConfigModel);
			_typeInformation[ERPDataType.Boolean] = new TypeInformation();
			_typeInformation[ERPDataType.Boolean].ColumnConfigModelType = typeof(BoolConfigModel);
			// Only RefCol, Document, MailDocument, Directory and ExtensionManaged set
			// DialogConfigModelType; every other entry leaves it null.
			_typeInformation[ERPDataType.RefCol] = new TypeInformation();
			_typeInformation[ERPDataType.RefCol].ColumnConfigModelType = typeof(RefColColumnConfigModel);
			_typeInformation[ERPDataType.RefCol].DialogConfigModelType = typeof(RefColDialogConfigModel);
			_typeInformation[ERPDataType.Document] = new TypeInformation();
			_typeInformation[ERPDataType.Document].ColumnConfigModelType = typeof(DocumentConfigModel);
			_typeInformation[ERPDataType.Document].DialogConfigModelType = typeof(DocumentDialogModel);
			_typeInformation[ERPDataType.MailDocument] = new TypeInformation();
			_typeInformation[ERPDataType.MailDocument].ColumnConfigModelType = typeof(MailDocumentConfigModel);
			_typeInformation[ERPDataType.MailDocument].DialogConfigModelType = typeof(DocumentDialogModel);
			_typeInformation[ERPDataType.Directory] = new TypeInformation();
			_typeInformation[ERPDataType.Directory].ColumnConfigModelType = typeof(DirectorySettingsModel);
			_typeInformation[ERPDataType.Directory].DialogConfigModelType = typeof(DirectoryDialogModel);
			_typeInformation[ERPDataType.Expression] = new TypeInformation();
			_typeInformation[ERPDataType.Expression].ColumnConfigModelType = typeof(ExpressionConfigModel);
			_typeInformation[ERPDataType.Enum] = new TypeInformation();
			_typeInformation[ERPDataType.Enum].ColumnConfigModelType = typeof(EnumConfigModel);
			_typeInformation[ERPDataType.Counter] = new TypeInformation();
			_typeInformation[ERPDataType.Counter].ColumnConfigModelType = typeof(CounterConfigModel);
			_typeInformation[ERPDataType.ExtensionManaged] = new TypeInformation();
			_typeInformation[ERPDataType.ExtensionManaged].ColumnConfigModelType = typeof(ExtRefColConfigModel);
			_typeInformation[ERPDataType.ExtensionManaged].DialogConfigModelType = typeof(ExtRefDlgConfigModel);
			// DateInfomation and Memo reuse the plain text column model rather than having their
			// own.
			_typeInformation[ERPDataType.DateInfomation] = new TypeInformation();
			_typeInformation[ERPDataType.DateInfomation].ColumnConfigModelType = typeof(TextConfigModel);
			_typeInformation[ERPDataType.Memo] = new TypeInformation();
			_typeInformation[ERPDataType.Memo].ColumnConfigModelType = typeof(TextConfigModel);
			_typeInformation[ERPDataType.TelephoneNumber] = new TypeInformation();
			_typeInformation[ERPDataType.TelephoneNumber].ColumnConfigModelType = typeof(PhoneConfigModel);
		}
		// A type with no entry gets a new TypeInformation with both properties null instead of an
		// exception. This object is not cached, so each such call returns a fresh instance.
		if (!_typeInformation.ContainsKey(type))
		{
			return new TypeInformation();
		}
		return _typeInformation[type];
	}

	/// <summary>
	/// Picks the CLR type for a column. The value types are nullable so empty cells can hold null.
	/// Date, DateTime and Time all map to DateTime?, Expression maps to object, and every unlisted
	/// type, such as Memo, RefCol, Enum or Counter, maps to string.
	/// </summary>
	public static Type ToType(this ERPDataType dt)
	{
		switch (dt)
		{
		case ERPDataType.Date:
		case ERPDataType.DateTime:
		case ERPDataType.Time:
			return typeof(DateTime?);
		case ERPDataType.Int:
			return typeof(int?);
		case ERPDataType.Decimal:
			return typeof(decimal?);
		case ERPDataType.Boolean:
			return typeof(bool?);
		case ERPDataType.Expression:
			return typeof(object);
		default:
			return typeof(string);
		}
	}

	/// <summary>
	/// Copies the group's Name into Login, DisplayName into Name and EntityId into Id, then tags
	/// the result as GROUP. The group must not be null, since its members are read directly.
	/// </summary>
	public static ERPCredObject ToCredObject(this MgmtVirtualGroup group)
	{
		return new ERPCredObject
		{
			Login = group.Name,
			Name = group.DisplayName,
			Id = group.EntityId,
			Description = group.Description,
			Type = CredObjectType.GROUP
		};
	}

	/// <summary>
	/// Delegates to the ERPViewInfo overload. The view itself must be non-null because Info is read
	/// directly, but a null Info yields null.
	/// </summary>
	public static PivotConfiguration GetPivotConfiguration(this ERPView view)
	{
		return view.Info.GetPivotConfiguration();
	}

	/// <summary>
	/// Parses ExtendedConfiguration into a JObject and reads its "pivot" token. The
	/// null-conditional chain gives null when ToJObject returns null or no such token exists. A
	/// failed conversion, or a null ViewConfig dereferenced inside the try, is logged and also
	/// yields null.
	/// </summary>
	public static PivotConfiguration GetPivotConfiguration(this MgmtView view)
	{
		if (view == null)
		{
			return null;
		}
		try
		{
			return Helper.ToJObject(view.ViewConfig.ExtendedConfiguration)?.SelectToken("pivot")?.ToObject<PivotConfiguration>();
		}
		catch (Exception e)
		{
			Logging.WriteException(e);
		}
		return null;
	}

	/// <summary>
	/// Same steps as the MgmtView overload, but the JSON comes from info.Configuration.
	/// </summary>
	public static PivotConfiguration GetPivotConfiguration(this ERPViewInfo info)
	{
		if (info == null)
		{
			return null;
		}
		try
		{
			return Helper.ToJObject(info.Configuration.ExtendedConfiguration)?.SelectToken("pivot")?.ToObject<PivotConfiguration>();
		}
		catch (Exception e)
		{
			Logging.WriteException(e);
		}
		return null;
	}

	/// <summary>
	/// Delegates to the ERPViewInfo overload; view must be non-null.
	/// </summary>
	public static PivotConfiguration GetPivotUserConfiguration(this ERPView view)
	{
		return view.Info.GetPivotUserConfiguration();
	}

	/// <summary>
	/// UserConfiguration holds JSON for a ViewUserConfiguration, and only its Pivot part is
	/// returned.
	/// </summary>
	public static PivotConfiguration GetPivotUserConfiguration(this ERPViewInfo info)
	{
		if (info == null)
		{
			return null;
		}
		// Null or empty user configuration skips parsing entirely and returns null.
		if (!string.IsNullOrEmpty(info.UserConfiguration))
		{
			try
			{
				// JsonConvert returns null for the JSON literal null, so the ?. guards that case;
				// malformed JSON throws and is logged below.
				return Newtonsoft.Json.JsonConvert.DeserializeObject<ViewUserConfiguration>(info.UserConfiguration)?.Pivot;
			}
			catch (Exception e)
			{
				Logging.WriteException(e);
			}
		}
		return null;
	}
}
