/*
 * Request bodies sent to the server. Each is a plain data class with no logic, and each property
 * is written under the JSON name given by its System.Text.Json JsonPropertyName attribute.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class SetCredRulesRequest
	{
		/// <summary>
		/// Rules use the same ERPCredRule type that GetCredRulesResult returns.
		/// </summary>
		[JsonPropertyName("resource")]
		public string Resource { get; set; }
		[JsonPropertyName("permissions")]
		public string[] Permissions { get; set; }
		[JsonPropertyName("rules")]
		public ERPCredRule[] Rules { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class CancelBackgroundJobRequest
	{
		[JsonPropertyName("jobId")]
		public int JobId { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ResumeBackgroundJobRequest
	{
		[JsonPropertyName("jobId")]
		public int JobId { get; set; }
		/// <summary>
		/// Arguments is serialized as a JSON object whose values are all strings.
		/// </summary>
		[JsonPropertyName("arguments")]
		public Dictionary<string, string> Arguments { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class ProcessOCRRequest
	{
		[JsonPropertyName("reference")]
		public int Reference { get; set; }
		[JsonPropertyName("fieldName")]
		public string FieldName { get; set; }
		[JsonPropertyName("entities")]
		public ERPEntity[] Entities { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class SaveUserConfigRequest
	{
		/// <summary>
		/// ElementId is nullable, so a request may carry no element id. Configuration is sent as a
		/// single string.
		/// </summary>
		[JsonPropertyName("type")]
		public UserConfigurationType Type { get; set; }
		[JsonPropertyName("elementId")]
		public int? ElementId { get; set; }
		[JsonPropertyName("configuration")]
		public string Configuration { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetFilteredViewActionsRequest
	{
		[JsonPropertyName("viewRef")]
		public int ViewRef { get; set; }
		/// <summary>
		/// FilterValues goes out as a JSON object of string pairs.
		/// </summary>
		[JsonPropertyName("filterValues")]
		public Dictionary<string, string> FilterValues { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetExtendedExportEntitiesRequest
	{
		[JsonPropertyName("reference")]
		public int Reference { get; set; }
		/// <summary>
		/// Ids is sent as a JSON array of integers next to the single Reference number.
		/// </summary>
		[JsonPropertyName("ids")]
		public int[] Ids { get; set; }
	}

	[System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
	class GetViewDataRequest
	{
		/// <summary>
		/// The two filters, the query and the two data type names are separate strings, so each can
		/// be set or left null on its own.
		/// </summary>
		[JsonPropertyName("type")]
		public ViewDataType Type { get; set; }
		[JsonPropertyName("reference")]
		public int Reference { get; set; }
		[JsonPropertyName("databaseFilter")]
		public string DatabaseFilter { get; set; }
		[JsonPropertyName("datasetFilter")]
		public string DatasetFilter { get; set; }
		[JsonPropertyName("queryExpression")]
		public string QueryExpression { get; set; }
		[JsonPropertyName("dataTypeName")]
		public string DataTypeName { get; set; }
		[JsonPropertyName("dataTypeNamespace")]
		public string DataTypeNamespace { get; set; }
	}
}
