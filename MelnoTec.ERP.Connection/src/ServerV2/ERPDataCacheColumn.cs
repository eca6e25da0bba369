using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of ERPDataCacheColumn: one cached column with its storage type.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPDataCacheColumn
    {
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }
        [JsonPropertyName("storageType")]
        public ERPStorageType StorageType { get; set; }
    }
}
