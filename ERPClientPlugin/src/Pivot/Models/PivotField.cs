/*
 * Describes one field of a pivot layout: the source field and display name, the area and position
 * it occupies, and its grouping, sorting, summary and top-values options, serialized under
 * camelCase keys. Each property is a DevExpress view-model value, so changes notify bindings.
 * FieldArea also notifies Visible because that flag is derived from it. DXFieldArea converts the
 * area to and from the DevExpress pivot grid enum and writes through FieldArea. Clone copies the
 * field through a JSON round trip and then restores DataType, which is not serialized.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    using System.Collections.Generic;

    using MelnoTec.DMS.ClientPlugin.ERP.Chart.Models;
    using MelnoTec.ERP.Connection;

    using DevExpress.Mvvm;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class PivotField : ViewModelBase
    {
        /// <summary>
        /// Newtonsoft.Json runs this constructor before applying keys, so these defaults stay for
        /// keys missing from the JSON. The DefaultValue attributes below match these values.
        /// </summary>
        public PivotField()
        {
            this.ShowGroupIntervalName = true;
            this.GroupInterval = PivotFieldGroupInterval.Default;
            this.SummaryType = PivotFieldSummaryType.Sum;
            this.TopValueCount = 5;
        }

        [JsonProperty("id")]
        public string Id
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        [JsonProperty("fieldName")]
        public string FieldName
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        [JsonProperty("displayName")]
        public string DisplayName
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        [JsonProperty("fieldAreaIndex")]
        public int FieldAreaIndex
        {
            get => this.GetValue<int>();
            set => this.SetValue(value);
        }

        [JsonProperty("fieldArea")]
        public PivotFieldArea FieldArea
        {
            get => this.GetValue<PivotFieldArea>();
            set
            {
                if (this.SetValue(value))
                {
                    // Visible is announced as well because its getter reads FieldArea, and
                    // bindings to it would otherwise show a stale value.
                    this.RaisePropertiesChanged(nameof(Visible), nameof(FieldArea));
                }
            }
        }

        [JsonIgnore]
        public bool Visible
        {
            // The area None means hidden. Showing a hidden field puts it in the filter
            // area; hiding moves it to the field list. A field that is already visible keeps its
            // current area.
            get => this.FieldArea != PivotFieldArea.None;
            set
            {
                if (value && FieldArea == PivotFieldArea.None)
                    FieldArea = PivotFieldArea.FilterArea;

                if (!value && FieldArea != PivotFieldArea.None)
                    FieldArea = PivotFieldArea.FieldList;
            }
        }

        [JsonIgnore]
        public DevExpress.Xpf.PivotGrid.FieldArea DXFieldArea
        {
            // PivotTypeConversions maps between the two enums. Setting this property goes through
            // FieldArea, so Visible is notified too.
            get => PivotTypeConversions.ToDX(this.FieldArea);
            set => this.FieldArea = PivotTypeConversions.FromDX(value);
        }

        [System.ComponentModel.DefaultValue(PivotFieldGroupInterval.Default) ]
        [JsonProperty("groupInterval")]
        public PivotFieldGroupInterval GroupInterval
        {
            get => this.GetValue<PivotFieldGroupInterval>();
            set => this.SetValue(value);
        }

        [System.ComponentModel.DefaultValue(true)]
        [JsonProperty("showGroupIntervalName")]
        public bool ShowGroupIntervalName
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        /// <summary>
        /// JsonIgnore keeps the format out of the stored layout and out of Clone's copy.
        /// </summary>
        [JsonIgnore]
        public string Format
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        [JsonProperty("sortOrder")]
        public PivotSortOrder SortOrder
        {
            get => this.GetValue<PivotSortOrder>();
            set => this.SetValue(value);
        }

        /// <summary>
        /// Identifies the field that this field's values are sorted by.
        /// </summary>
        [JsonProperty("sortByFieldId")]
        public string SortByFieldId
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        /// <summary>
        /// Each condition pairs a field id with a value.
        /// </summary>
        [JsonProperty("sortByConditions")]
        public List<PivotSortByCondition> SortByConditions
        {
            get => this.GetValue<List<PivotSortByCondition>>();
            set => this.SetValue(value);
        }

        [System.ComponentModel.DefaultValue(PivotFieldSummaryType.Sum)]
        [JsonProperty("summaryType")]
        public PivotFieldSummaryType SummaryType
        {
            get => this.GetValue<PivotFieldSummaryType>();
            set => this.SetValue(value);
        }

        [JsonProperty("showSummaryTypeName")]
        public bool ShowSummaryTypeName
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        [JsonProperty("showTopValues")]
        public bool ShowTopValues
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        [System.ComponentModel.DefaultValue(5)]
        [JsonProperty("topValueCount")]
        public int TopValueCount
        {
            get => this.GetValue<int>();
            set => this.SetValue(value);
        }

        [System.ComponentModel.DefaultValue(false)]
        [JsonProperty("topValueShowOthers")]
        public bool TopValueShowOthers
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        /// <summary>
        /// Keys that match no property land here and are serialized again, so Clone keeps them as
        /// well.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData { get; set; }

        /// <summary>
        /// Excluded from JSON, so Clone copies it by hand.
        /// </summary>
        [JsonIgnore]
        public ERPDataType DataType { get; set; }

        public PivotField Clone()
        {
            if (this == null)
            {
                return null;
            }

            // The round trip builds new instances throughout, including the SortByConditions list,
            // so the copy shares no list with the original. Members marked JsonIgnore are dropped,
            // so Format is null in the copy and DataType is restored on the next line.
            var result = JsonConvert.DeserializeObject<PivotField>(JsonConvert.SerializeObject(this));
            result.DataType = this.DataType;
            return result;
        }
    }
}
