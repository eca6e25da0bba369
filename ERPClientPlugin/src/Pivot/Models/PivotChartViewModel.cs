/*
 * Connects a pivot's state to the chart: it exposes the data source, the diagram settings and a
 * fixed list of supported chart types. The constructor finds or creates a diagram entry inside
 * PivotState.Diagrams, so the chart settings become part of that state object. DateTimeMeasureUnit
 * is held on this model, is excluded from JSON, and is pushed into the diagram each time it
 * changes. The type list is built once and shared by all instances through SupportedTypes.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    using System.Collections.ObjectModel;
    using System.Linq;

    using MelnoTec.Common;
    using MelnoTec.DMS.ClientPlugin.ERP.Chart;
    using MelnoTec.DMS.ClientPlugin.ERP.Chart.Models;

    using DevExpress.Mvvm;

    using Newtonsoft.Json;

    public class PivotChartViewModel : ViewModelBase, IChartModel, IChartConfigModel
    {
        static PivotChartViewModel()
        {
            // Runs once per application domain. The resulting list keeps this order.
            var types = new[]
            {
                ChartType.XYDiagram2D_BarSideBySideSeries2D,
                ChartType.XYDiagram2D_BarFullStackedSeries2D,
                
                ChartType.XYDiagram2D_LineSeries2D,

                ChartType.XYDiagram2D_AreaSeries2D,
                ChartType.XYDiagram2D_AreaStackedSeries2D,

                ChartType.XYDiagram2D_PointSeries2D,
            };

            // Each entry pairs a chart type with the name from ToFriendlyName. The read-only
            // wrapper stops instances from changing the shared list.
            ChartTypes = new ReadOnlyCollection<ChartTypeSelection>(
                types.Select(a => new ChartTypeSelection()
                {
                    Type = a,
                    Name = a.ToFriendlyName(),
                }).ToList());
        }

        public static ReadOnlyCollection<ChartTypeSelection> ChartTypes { get; }

        [JsonIgnore]
        public DateTimeMeasureUnit DateTimeMeasureUnit
        {
            get => this.GetValue<DateTimeMeasureUnit>();
            set
            {
                // SetValue returns true only on a real change, so the diagram is updated only
                // then.
                if (this.SetValue(value))
                {
                    if (this.DiagramModel != null)
                    {
                        this.DiagramModel.DateTimeMeasureUnit = value;
                    }
                }
            }
        }
        
        public PivotChartViewModel(PivotState pivotState, PivotDiagramModel diagram)
        {
            // State must be set first because the lookup below reads it. A null pivotState throws
            // there unless a diagram is passed in.
            this.State = pivotState;

            // A diagram passed in takes precedence. Otherwise the first diagram in the state whose
            // Id equals Constants.Limits.Essentials.TableName is reused.
            this.DiagramModel = diagram ?? this.State.Diagrams?.FirstOrDefault(a => a.Id == Constants.Limits.Essentials.TableName);
            if (this.DiagramModel == null)
            {
                // When neither exists, a diagram named "Chart" with that Id is created and added
                // to the state, and the collection is created first if it is null.
                this.DiagramModel = new PivotDiagramModel
                {
                     Id = Constants.Limits.Essentials.TableName,
                     Name = "Chart",
                };

                if (this.State.Diagrams == null)
                {
                    this.State.Diagrams = new ObservableCollection<PivotDiagramModel>();
                }

                this.State.Diagrams.Add(this.DiagramModel as PivotDiagramModel);
            }

            // The unit has not been set on this model yet, so the diagram receives
            // default(DateTimeMeasureUnit).
            this.DiagramModel.DateTimeMeasureUnit = this.DateTimeMeasureUnit;
        }

        [JsonIgnore]
        public PivotState State
        {
            get => this.GetValue<PivotState>();
            set => this.SetValue(value);
        }

        [JsonIgnore]
        public object DataSource
        {
            get => this.GetValue<object>();
            set => this.SetValue(value);
        }

        [JsonIgnore]
        public IChartDiagramModel DiagramModel
        {
            get => this.GetValue<IChartDiagramModel>();
            set => this.SetValue(value);
        }

        /// <inheritdoc />
        [JsonIgnore]
        public System.Collections.Generic.IEnumerable<ChartTypeSelection> SupportedTypes => ChartTypes;
    }
}
