namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Keys of a column's configuration that the designer writes (the same keys the column's expression editor
    /// reads and writes through its ConfigValue attributes).
    /// </summary>
    internal static class MgmtPropertyKeys
    {
        public const string Expression = "expression";
        public const string ExpressionDataType = "expr_data_type";
    }
}
