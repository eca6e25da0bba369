namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot
{
    /// <summary>
    /// Keys of an expression column's configuration, as the designer's expression settings write
    /// them (Models/ExpressionConfigModel).
    /// </summary>
    internal static class ERPExpressionConfiguration
    {
        public const string DateTypePropertyName = "date_type";
        public const string DisplayTypePropertyName = "display_type";
    }
}
