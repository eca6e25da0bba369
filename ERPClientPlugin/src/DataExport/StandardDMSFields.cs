namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport
{
    /// <summary>
    /// Ids of the DMS invoice fields an export offers as the default source of its fields (the
    /// invoice book's fields, RBINV_*, as the DATEV export names them).
    /// </summary>
    internal static class StandardDMSFields
    {
        public const string DocDate = "RBINV_DATE";
        public const string DocNr = "RBINV_NUMBER";
        public const string Creditor = "RBINV_CREDITOR";
        public const string Amount = "RBINV_BRUTTO_VALUE";
        public const string SingleExportedAt = "RBINV_EXPORTED_AT";
        public const string InvoiceBookingKarthago = "RBINV_BOOKING_KARTHAGO";
    }

    /// <summary>
    /// Ids of the columns of the DMS invoice booking table (StandardDMSFields.InvoiceBookingKarthago).
    /// </summary>
    internal static class StandardDMSSubFields
    {
        public const string InvoiceBookingNetAmountKarthago = "NET_AMOUNT";
        public const string InvoiceBookingTaxTypeIdKarthago = "TAX_TYPE_ID";
        public const string InvoiceBookingAccountNoKarthago = "ACCOUNT_NO";
        public const string InvoiceBookingText = "BOOKING_TEXT";
        public const string InvoiceBookingCostIdKarthago = "COST_ID";
        public const string InvoiceBookingPerformanceDateKarthago = "PERFORMANCE_DATE";
    }
}
