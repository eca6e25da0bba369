using System.Collections.Generic;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Part of scan import result
    /// </summary>
    public class ScanImportElementResult
    {
        /// <summary>
        /// Number of imported files
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Name of result (language-dependent)
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Additional result information (optional)
        /// </summary>
        public string Detail { get; set; }
    }
    /// <summary>
    /// Represents a result for scan directory
    /// </summary>
    public class ScanImportResult
    {
        /// <summary>
        /// Each list groups its results with a count per named result; none of the three lists is
        /// created here, so any of them can be null.
        /// </summary>
        public List<ScanImportElementResult> Sucessfull { get; set; }
        public List<ScanImportElementResult> Failed { get; set; }
        public List<ScanImportElementResult> Invalid { get; set; }
    }
}
