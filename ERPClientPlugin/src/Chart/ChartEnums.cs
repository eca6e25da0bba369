namespace MelnoTec.DMS.ClientPlugin.ERP.Chart
{
    /// <summary>
    /// Axis-neutral position of a chart element: Near is left or top, Far right or bottom
    /// (ChartTypeConversions maps it to the chart control's horizontal and vertical positions).
    /// </summary>
    public enum ChartPosition
    {
        NearOutside,
        Near,
        Center,
        Far,
        FarOutside,
    }

    /// <summary>
    /// Diagram and series kind of a chart, as stored in the chart settings.
    /// </summary>
    public enum ChartType
    {
        XYDiagram2D_BarSideBySideSeries2D,
        XYDiagram2D_BarFullStackedSeries2D,
        XYDiagram2D_LineSeries2D,
        XYDiagram2D_AreaSeries2D,
        XYDiagram2D_AreaStackedSeries2D,
        XYDiagram2D_PointSeries2D,
    }

    /// <summary>
    /// Time unit of a date axis, as stored in the chart settings.
    /// </summary>
    public enum DateTimeMeasureUnit
    {
        Unknwon,
        Millisecond,
        Second,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Quarter,
        Year,
    }
}
