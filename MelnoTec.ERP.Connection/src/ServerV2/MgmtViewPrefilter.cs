/*
 * Describes one prefilter of a view, as an element of MgmtView.Prefilters, serialized under fixed
 * keys. It points to a table column by TableColumnId and embeds a MgmtView in FilterView, so a
 * view and its prefilters nest recursively.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtViewPrefilter
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        /// <summary>
        /// Non-nullable, so a missing key reads as 0 and a JSON null fails to deserialize.
        /// </summary>
        [JsonPropertyName("tableColumnId")]
        public int TableColumnId { get; set; }
        [JsonPropertyName("filterView")]
        public MgmtView FilterView { get; set; }
        [JsonPropertyName("availableExpression")]
        public string AvailableExpression { get; set; }
        [JsonPropertyName("configuration")]
        public MgmtViewPrefilterConfiguration[] Configuration { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
    }
}
