namespace MelnoTec.DMS.ClientPlugin.ERP.Chart.Models
{
    /// <summary>
    /// The diagram settings of a chart.
    /// </summary>
    public interface IChartDiagramModel
    {
        ChartType Type { get; }
        DateTimeMeasureUnit DateTimeMeasureUnit { get; }
    }

    /// <summary>
    /// The model a chart window shows.
    /// </summary>
    public interface IChartModel
    {
    }
}
