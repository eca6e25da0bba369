namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Names of an ERP report's data: the prefix of the shared types, the members of the image and
    /// multiline types, and the shape of the binding renames that convert a version 1 report
    /// (regular expressions run over the layout XML: a data member path of the old data set, bounded
    /// as a whole word, becomes the path of the new data source).
    /// </summary>
    internal static class ReportArgs
    {
        public const string ERPReports = "ERPReports";
        public const string TableFieldPK = "RowKey";
        public const string TableFieldColumnName = "ColumnName";
        public const string TableFieldHandle = "Handle";
        public const string TableFieldImage = "Image";

        public static string GetSeperator() => ".";
        public static string GetWriteFormat() => @"\b";
        public static string GetReadFormat() => string.Empty;
        public static string GetReadPostfixDefault() => string.Empty;
    }

    /// <summary>
    /// Names in an ERP report's data: the old (version 1) data set, its row key column, and the
    /// group of a table's system fields.
    /// </summary>
    internal static class xReportDataSourceHelper
    {
        public const string tableDataExtract = "ERPReportData";
        public const string pkColumnName = "__Id";
        public const string CCSystemFields = "SystemFields";
    }
}
