/*
 * Holds an import type and an accounting month, both as strings, serialized to JSON as import_type
 * and accounting_month.
 */
using System.Text.Json.Serialization;

namespace MelnoTec.DATEVconnect
{
    public class UploadHelper
    {
        [JsonPropertyName("import_type")]
        public string ImportType { get; set; }
        [JsonPropertyName("accounting_month")]
        public string AccountingMonth { get; set; }
    }
}
