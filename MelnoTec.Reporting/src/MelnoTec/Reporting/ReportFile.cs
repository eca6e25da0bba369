/*
 * Holds a stored report's raw bytes together with its Metadata.
 */
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraReports.UI;

namespace MelnoTec.Reporting
{
    class ReportFile
    {
        public byte[] Data;
        public Metadata Metadata;
    }
}
