namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import
{
    /// <summary>
    /// Class to encapsulate results of the scan import
    /// </summary>
    internal class ScanImportResult
    {
        /// <summary>
        /// This is a plain data holder. All counts start at zero and the message starts as null.
        /// </summary>
        public ScanImportResult()
        { }

        internal string Message { get; set; }

        internal int TotalCount { get; set; }

        internal int ValidCount { get; set; }

        internal int InvalidCount { get; set; }

        internal int FailedCount { get; set; }
    }
}
