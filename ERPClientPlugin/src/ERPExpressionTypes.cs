namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Result type of an expression column, stored as its number in the column configuration
    /// ("ExpressionType", "expr_data_type"). Only members with an Order are offered in the editors.
    /// </summary>
    public enum ERPExpressionDataType
    {
        Undefined = 0,
        [Order(0)] Text = 1,
        [Order(1)] Number = 2,
        [Order(2)] DecimalNumber = 3,
        [Order(3)] Date = 4,
        [Order(4)] Boolean = 5,
        Unknown = 6,
    }

    /// <summary>
    /// What part of a date an expression column shows ("date_type", "DateType").
    /// </summary>
    public enum ERPExpressionDateType
    {
        [Order(0)] Date = 0,
        [Order(1)] Time = 1,
        [Order(2)] DateTime = 2,
    }

    /// <summary>
    /// How a text expression column is shown ("display_type").
    /// </summary>
    public enum ERPExpressionDisplayType
    {
        [Order(0)] Default = 0,
        [Order(1)] Mail = 1,
        [Order(2)] URL = 2,
    }
}

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The views a calendar list screen offers.
    /// </summary>
    public enum ViewTypes
    {
        Day,
        WorkWeek,
        Week,
        Month,
        Timeline,
    }
}
