using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Represents a mapping table column together with the ID and name of the table it belongs to.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtTableColumnWithTable
    {
        /// <summary>
        /// Pairs a column with its owning table so that a reference to it can be shown without
        /// loading the table.
        /// </summary>
        [JsonPropertyName("column")]
        public MgmtTableColumn Column { get; set; }

        [JsonPropertyName("tableName")]
        public string TableName { get; set; }

        /// <summary>
        /// The ID is not nullable and reads as 0 when absent.
        /// </summary>
        [JsonPropertyName("tableId")]
        public int TableId { get; set; }
    }
}
