namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    /// <summary>
    /// A chart's settings as its configuration panel edits them.
    /// </summary>
    public interface IChartConfigModel
    {
    }
}
