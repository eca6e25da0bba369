/*
 * Carries one dialog definition as plain data that System.Text.Json reads and writes; it has no
 * logic, so every rule about its values lives in the code that fills or consumes it. The dialog
 * refers to its source twice: by the nullable TableId or InterfaceId, and by the embedded
 * MgmtTable or MgmtInterface. It owns its MgmtDialogField and MgmtDialogAction arrays, which in
 * turn embed table columns and views.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Each JsonPropertyName pins the camel-case key, so renaming a C# property leaves the JSON
    /// format unchanged.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtDialog
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }
        /// <summary>
        /// Null when the key is missing or null; a plain int would read as 0 instead, which could
        /// not be told apart from a real id of 0.
        /// </summary>
        [JsonPropertyName("tableId")]
        public int? TableId { get; set; }
        [JsonPropertyName("table")]
        public MgmtTable Table { get; set; }
        [JsonPropertyName("interfaceId")]
        public int? InterfaceId { get; set; }
        [JsonPropertyName("interface")]
        public MgmtInterface Interface { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("internalName")]
        public string InternalName { get; set; }
        [JsonPropertyName("tableName")]
        public string TableName { get; set; }
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }
        [JsonPropertyName("title")]
        public string Title { get; set; }
        [JsonPropertyName("helpText")]
        public string HelpText { get; set; }
        [JsonPropertyName("layoutConfig")]
        public string LayoutConfig { get; set; }
        [JsonPropertyName("script")]
        public string Script { get; set; }
        [JsonPropertyName("showSystemFields")]
        public bool ShowSystemFields { get; set; }
        /// <summary>
        /// Null rather than empty when the key is absent, so readers must check before iterating.
        /// </summary>
        [JsonPropertyName("fields")]
        public MgmtDialogField[] Fields { get; set; }
        [JsonPropertyName("iconName")]
        public string IconName { get; set; }
        [JsonPropertyName("isInternal")]
        public bool IsInternal { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
        [JsonPropertyName("singleEntityOnly")]
        public bool SingleEntityOnly { get; set; }
        /// <summary>
        /// Nullable, so a JSON null is accepted here, whereas the non-nullable DateTime in
        /// MgmtScheduledAction fails to deserialize on null.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime? Timestamp { get; set; }
        [JsonPropertyName("actions")]
        public MgmtDialogAction[] Actions { get; set; }
        [JsonPropertyName("hasError")]
        public bool HasError { get; set; }
    }
}
