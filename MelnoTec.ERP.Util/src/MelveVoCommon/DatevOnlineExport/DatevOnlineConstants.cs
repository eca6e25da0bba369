namespace MelveVoCommon.DatevOnlineExport
{
    /// <summary>
    /// XML namespaces and version of the DATEV online files (document.xml and the ledger files).
    /// </summary>
    public static class DatevOnlineConstants
    {
        public const string LEDGER_NS = "http://xml.datev.de/bedi/tps/ledger/v050";
        public const string DOCUMENT_NS = "http://xml.datev.de/bedi/tps/document/v050";
        public const string VERSION = "5.0";
        public const string GENERATING_SYSTEM = "MelveVo";
    }
}
