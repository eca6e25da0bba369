namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnlineExport
{
    /// <summary>
    /// Values of the record field "Is_for_which_books" (compared without case and surrounding
    /// spaces): the books an invoice is exported to.
    /// </summary>
    internal static class ERPValues
    {
        public const string CashBook = "CashBook";
        public const string AccountsReceivableLedger = "AccountsReceivableLedger";
    }
}
