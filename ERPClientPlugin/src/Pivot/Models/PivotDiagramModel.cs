/*
 * Chart settings for one pivot diagram, held as bindable DevExpress view-model properties and
 * serialized opt-in, so only members marked JsonProperty are written, under camelCase keys. The
 * constructor sets the starting values: crosshair on, legend shown at FarOutside and Near, and
 * measure unit Unknwon. JSON keys that match no property are collected in AdditionalData and
 * written back out. LegendConfig returns the same object, so legend settings are read from the
 * diagram itself.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    using MelnoTec.DMS.ClientPlugin.ERP.Chart;
    using MelnoTec.DMS.ClientPlugin.ERP.Chart.Models;

    using DevExpress.Mvvm;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// OptIn also keeps ViewModelBase's own members out of the JSON, and members without
    /// JsonProperty are skipped even when they have no JsonIgnore.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PivotDiagramModel : ViewModelBase, IChartDiagramModel
    {
        public PivotDiagramModel()
        {
            // Newtonsoft.Json runs this constructor before applying keys, so these values remain
            // for any key the JSON lacks.
            this.CrosshairEnabled = true;

            this.ShowLegend = true;
            this.LegendHorizontalPosition = ChartPosition.FarOutside;
            this.LegendVerticalPosition = ChartPosition.Near;

            // The unit is never serialized, so every loaded diagram starts with this value until a
            // chart model assigns one.
            this.DateTimeMeasureUnit = DateTimeMeasureUnit.Unknwon;
        }
        
        /// <inheritdoc />
        [JsonIgnore]
        public DateTimeMeasureUnit DateTimeMeasureUnit
        {
            get => this.GetValue<DateTimeMeasureUnit>();
            set => this.SetValue(value);
        }
        
        /// <inheritdoc />
        [JsonProperty("id")]
        public string Id
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        /// <inheritdoc />
        [JsonProperty("name")]
        public string Name
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        /// <inheritdoc />
        [JsonProperty("type")]
        public ChartType Type
        {
            get => this.GetValue<ChartType>();
            set => this.SetValue(value);
        }
        
        /// <inheritdoc />
        [JsonProperty("labelsVisibility")]
        public bool LabelsVisibility
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        /// <inheritdoc />
        [JsonProperty("crosshairEnabled")]
        public bool CrosshairEnabled
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        /// <inheritdoc />
        [JsonProperty("showLegend")]
        public bool ShowLegend
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        /// <inheritdoc />
        [JsonProperty("legendHorizontalPosition")]
        public ChartPosition LegendHorizontalPosition
        {
            get => this.GetValue<ChartPosition>();
            set => this.SetValue(value);
        }

        /// <inheritdoc />
        [JsonProperty("legendVerticalPosition")]
        public ChartPosition LegendVerticalPosition
        {
            get => this.GetValue<ChartPosition>();
            set => this.SetValue(value);
        }

        /// <inheritdoc />
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData
        {
            get;
            set;
        }

        /// <summary>
        /// Returns this instance, not a separate object.
        /// </summary>
        public IChartDiagramModel LegendConfig => this;
    }
}
