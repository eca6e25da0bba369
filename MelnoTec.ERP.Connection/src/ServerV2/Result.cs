/*
 * Response shapes read back from the server: one streaming base class and plain JSON results. Each
 * property maps to the JSON name in its JsonPropertyName attribute. A field missing from the
 * response leaves the property at its default: null for arrays, strings, dictionaries and objects,
 * and zero or false for numbers and flags. Streamed results keep their payload in Data, outside
 * the JSON, as GetTranslationFileResult shows. Several shapes share element types such as
 * ERPEntity arrays, so one entity type serves reads, saves, previews and OCR results.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
	#region Utility

	/// <summary>
	/// Data is excluded from JSON, so the stream is never read from or written to the serialized
	/// body and has to be set separately.
	/// </summary>
	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class StreamingResultBase
	{
		[JsonIgnore]
		public Stream Data { get; set; }
	}

	#endregion
	#region Results

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class InitializeResult
	{
		/// <summary>
		/// The three version numbers are unsigned, so a negative value in the response makes
		/// deserialization fail.
		/// </summary>
		[JsonPropertyName("result")]
		public InitializeResultType Result { get; set; }

		[JsonPropertyName("serverApiVersion")]
		public uint ServerAPIVersion { get; set; }

		[JsonPropertyName("minExportApiVersion")]
		public uint MinExportApiVersion { get; set; }

		[JsonPropertyName("maxExportApiVersion")]
		public uint MaxExportApiVersion { get; set; }

		/// <summary>
		/// Configuration arrives as a flat map of string keys to string values.
		/// </summary>
		[JsonPropertyName("configuration")]
		public Dictionary<string, string> Configuration { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetApplicationsResult
	{
		[JsonPropertyName("applications")]
		public ERPApplication[] Applications { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetViewGroupsResult
	{
		[JsonPropertyName("viewGroups")]
		public ERPViewGroup[] ViewGroups { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetViewGroupPathResult
	{
		/// <summary>
		/// This pairs one application with an array of view groups, whereas GetViewGroupsResult and
		/// GetChildViewGroupsResult carry only the groups.
		/// </summary>
		[JsonPropertyName("application")]
		public ERPApplication Application { get; set; }
		[JsonPropertyName("viewGroups")]
		public ERPViewGroup[] ViewGroups { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetChildViewGroupsResult
	{
		[JsonPropertyName("viewGroups")]
		public ERPViewGroup[] ViewGroups { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetViewsResult
	{
		[JsonPropertyName("views")]
		public ERPView[] Views { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetDialogResult
	{
		[JsonPropertyName("dialog")]
		public ERPDialogConfig Dialog { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class UpdateDialogFieldConfigResult
	{
		[JsonPropertyName("config")]
		public Dictionary<string, string> Config { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetMetadataResult
	{
		[JsonPropertyName("metadata")]
		public Dictionary<string, string> Metadata { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetNewEntityResult
	{
		[JsonPropertyName("entity")]
		public ERPEntity Entity { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetEntitiesResult
	{
		[JsonPropertyName("entities")]
		public ERPEntity[] Entities { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class SaveEntitiesResult
	{
		[JsonPropertyName("entities")]
		public ERPEntity[] Entities { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class CallScriptResult
	{
		[JsonPropertyName("result")]
		public string Result { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ResolveBarcodeResult
	{
		/// <summary>
		/// EntityId is nullable and stays null when the response omits it or sends null. IsValid
		/// and AddToExiting fall back to false when absent.
		/// </summary>
		[JsonPropertyName("entityId")]
		public int? EntityId { get; set; }

		[JsonPropertyName("isValid")]
		public bool IsValid { get; set; }

		[JsonPropertyName("addToExisting")]
		public bool AddToExiting { get; set; }

		[JsonPropertyName("reference")]
		public int Reference { get; set; }

		/// <summary>
		/// The scan config and scan profile are separate objects, and each stays null if the
		/// response leaves it out.
		/// </summary>
		[JsonPropertyName("scanConfig")]
		public ERPScanConfig ScanConfig { get; set; }

		[JsonPropertyName("scanProfile")]
		public ERPScanProfile ScanProfile { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetViewPreviewEntitiesResult
	{
		[JsonPropertyName("entities")]
		public ERPEntity[] Entities { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class AcquireEntityLockResult
	{
		/// <summary>
		/// This uses the same two integer arrays as ReleaseEntityLockResult, so both lock calls
		/// report their outcome in one shape.
		/// </summary>
		[JsonPropertyName("success")]
		public int[] Success { get; set; }
		[JsonPropertyName("failed")]
		public int[] Failed { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ReleaseEntityLockResult
	{
		[JsonPropertyName("success")]
		public int[] Success { get; set; }
		[JsonPropertyName("failed")]
		public int[] Failed { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetTranslationFileResult : StreamingResultBase, IStreamResult
	{
		/// <summary>
		/// Hash is ignored by JSON and is instead tagged with APIHeaderValue under the name hash.
		/// Together with Data, this means no property of this result is read from a JSON body.
		/// </summary>
		[DMS.APIHeaderValue("hash")]
		[JsonIgnore]
		public string Hash { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ValidateImportResult
	{
		/// <summary>
		/// Error is typed ImportError, while ApplicationId, PackageName and RootDirSuggestion are
		/// strings. NeedsRootDir defaults to false when absent.
		/// </summary>
		[JsonPropertyName("error")]
		public ImportError Error { get; set; }
		[JsonPropertyName("applicationId")]
		public string ApplicationId { get; set; }
		[JsonPropertyName("packageName")]
		public string PackageName { get; set; }
		[JsonPropertyName("needsRootDir")]
		public bool NeedsRootDir { get; set; }
		[JsonPropertyName("rootDirSuggestion")]
		public string RootDirSuggestion { get; set; }
		[JsonPropertyName("versions")]
		public ValidateImportVersionResult[] Versions { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ImportEntitiesRequestResult
	{
		/// <summary>
		/// Wraps the per-item import results in one array.
		/// </summary>
		[JsonPropertyName("importResult")]
		public ResXImportResult[] ImportResult { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetCredRulesResult
	{
		[JsonPropertyName("rules")]
		public ERPCredRule[] Rules { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetServerInformationResult
	{
		[JsonPropertyName("values")]
		public ServerInformationValue[] Values { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetRootPropertiesResult
	{
		[JsonPropertyName("rootProps")]
		public ERPRootProperties RootProps { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetViewStructureResult
	{
		/// <summary>
		/// Carries applications, view groups and views as three flat arrays in one response.
		/// </summary>
		[JsonPropertyName("applications")]
		public ERPApplication[] Applications { get; set; }
		[JsonPropertyName("viewGroups")]
		public ERPViewGroup[] ViewGroups { get; set; }
		[JsonPropertyName("views")]
		public ERPView[] Views { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ProcessOCRResult
	{
		[JsonPropertyName("entities")]
		public ERPEntity[] Entities { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetFilteredViewActionsResult
	{
		/// <summary>
		/// Returns the filtered actions together with one entity, and each is null if absent.
		/// </summary>
		[JsonPropertyName("actions")]
		public ERPViewActions Actions { get; set; }
		[JsonPropertyName("entity")]
		public ERPEntity Entity { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ERPExportEntityProperty
	{
		/// <summary>
		/// Describes one property set as an ERPDataType plus a string map of properties. The main
		/// set and sub sets key these descriptions by string.
		/// </summary>
		[JsonPropertyName("dataType")]
		public ERPDataType DataType { get; set; }
		[JsonPropertyName("properties")]
		public Dictionary<string, string> Properties { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ExtendedExportEntitiesResult
	{
		/// <summary>
		/// Holds one main set plus any number of sub sets. SubSets is null, not empty, when the
		/// response omits it.
		/// </summary>
		[JsonPropertyName("mainSet")]
		public ExportEntitiesMainSet MainSet { get; set; }
		[JsonPropertyName("subSets")]
		public ExportEntitiesSubSet[] SubSets { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ExportEntitiesMainSet
	{
		[JsonPropertyName("displayName")]
		public string DisplayName { get; set; }
		[JsonPropertyName("entities")]
		public ERPExportEntity[] Entities { get; set; }
		[JsonPropertyName("properties")]
		public Dictionary<string, ERPExportEntityProperty> Properties { get; set; }
		/// <summary>
		/// ERPEntities holds full ERPEntity objects next to the ERPExportEntity array in Entities.
		/// </summary>
		[JsonPropertyName("erpEntities")]
		public ERPEntity[] ERPEntities { get; set; }
		[JsonPropertyName("dialog")]
		public ERPDialogConfig Dialog { get; set; }
		/// <summary>
		/// Files maps string keys to byte arrays, and System.Text.Json reads each byte array from a
		/// Base64 string.
		/// </summary>
		[JsonPropertyName("files")]
		public Dictionary<string, byte[]> Files { get; set; }
		/// <summary>
		/// Error, Warning, Info and Question are independent strings, so one response can carry
		/// several kinds of message at once.
		/// </summary>
		[JsonPropertyName("error")]
		public string Error { get; set; }
		[JsonPropertyName("warning")]
		public string Warning { get; set; }
		[JsonPropertyName("info")]
		public string Info { get; set; }
		[JsonPropertyName("question")]
		public string Question { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ExportEntitiesSubSet
	{
		/// <summary>
		/// Holds the same display name, entities and property map as the main set, without its
		/// other fields.
		/// </summary>
		[JsonPropertyName("displayName")]
		public string DisplayName { get; set; }
		[JsonPropertyName("entities")]
		public ERPExportEntity[] Entities { get; set; }
		[JsonPropertyName("properties")]
		public Dictionary<string, ERPExportEntityProperty> Properties { get; set; }
	}

	#endregion
}
