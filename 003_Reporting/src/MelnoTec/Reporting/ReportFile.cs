using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraReports.UI;
using MelnoTec.Common.Json;

namespace MelnoTec.Reporting
{
    class ReportFile
    {
        public byte[] Data;
        public Metadata Metadata;
    }
}
