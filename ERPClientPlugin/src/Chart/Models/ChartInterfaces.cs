namespace MelnoTec.DMS.ClientPlugin.ERP.Chart.Models
{
    /// <summary>
    /// The diagram settings of a chart.
    /// </summary>
    public interface IChartDiagramModel
    {
        ChartType Type { get; }
        DateTimeMeasureUnit DateTimeMeasureUnit { get; set; }
    }

    /// <summary>
    /// The model a chart window shows.
    /// </summary>
    public interface IChartModel
    {
    }
}

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart.Models
{
    /// <summary>
    /// File format a chart is exported to.
    /// </summary>
    public enum DiagramExportType
    {
        JPG,
        PDF,
    }
}
