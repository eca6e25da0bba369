namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Texts (translation keys, read through .L()) the designer's view group and scan profile editors show.
    /// </summary>
    internal static class Messages
    {
        public const string Error = "Fehler";
        public const string VirtualTableManagerName = "Virtuelle Tabellen";
    }
}
