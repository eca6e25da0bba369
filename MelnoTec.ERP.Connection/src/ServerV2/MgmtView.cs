/*
 * Describes a view with its group, columns, actions and prefilters, as JSON data under fixed keys.
 * It may belong to an application, a table or an interface, each given by a nullable id. Views
 * nest recursively: a MgmtViewPrefilter holds a MgmtView in FilterView, and MgmtDialogField also
 * embeds one, so a serialized graph can run deep.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtView
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("applicationId")]
        public int? ApplicationId { get; set; }
        [JsonPropertyName("tableId")]
        public int? TableId { get; set; }
        [JsonPropertyName("interfaceId")]
        public int? InterfaceId { get; set; }
        [JsonPropertyName("group")]
        public MgmtViewGroup Group { get; set; }
        [JsonPropertyName("columns")]
        public MgmtViewColumn[] Columns { get; set; }
        /// <summary>
        /// A typed ERPViewConfiguration object, unlike DashboardConfig and UserConfiguration, which
        /// stay raw strings.
        /// </summary>
        [JsonPropertyName("viewConfig")]
        public ERPViewConfiguration ViewConfig { get; set; }
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("actions")]
        public MgmtViewAction[] Actions { get; set; }
        [JsonPropertyName("prefilters")]
        public MgmtViewPrefilter[] Prefilters { get; set; }
        [JsonPropertyName("dashboardConfig")]
        public string DashboardConfig { get; set; }
        [JsonPropertyName("timestamp")]
        public DateTime? Timestamp { get; set; }
        [JsonPropertyName("userConfiguration")]
        public string UserConfiguration { get; set; }
    }
}
