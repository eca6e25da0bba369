/*
 * Describes one field of a dialog, as an element of MgmtDialog.Fields. It can reference a table
 * column, an interface field and a MgmtView at once, and this type does not require that only one
 * is set, so consumers decide which applies.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtDialogField
    {
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("field")]
        public MgmtTableColumn Field { get; set; }
        [JsonPropertyName("interfaceField")]
        public MgmtInterfaceField InterfaceField { get; set; }
        [JsonPropertyName("view")]
        public MgmtView View { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        /// <summary>
        /// Expression kept as text next to the plain IsReadOnly flag; nothing here combines the
        /// two.
        /// </summary>
        [JsonPropertyName("isReadOnlyExpr")]
        public string IsReadOnlyExpr { get; set; }
        [JsonPropertyName("isVisibleExpr")]
        public string IsVisibleExpr { get; set; }
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }
        [JsonPropertyName("configuration")]
        public MgmtDialogFieldConfig[] Configuration { get; set; }
    }
}
