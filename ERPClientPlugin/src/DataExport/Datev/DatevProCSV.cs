namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
    /// <summary>
    /// Formats of the DATEV CSV file (EXTF) that the field definitions write.
    /// </summary>
    internal static class DatevProCSV
    {
        public const string DateOnlyFormat = "yyyyMMdd";
    }

    /// <summary>
    /// Debit/credit mark of a booking line (Soll/Haben-Kennzeichen).
    /// </summary>
    internal static class Flags
    {
        public const string DATEV_FLAG_SACHKONTO = "S";
        public const string DATEV_FLAG_DEBITOR = "H";
    }

    /// <summary>
    /// A yes/no column as DATEV writes it (0 / 1).
    /// </summary>
    internal static class FormatBool
    {
        public const int Disable = 0;
        public const int Enable = 1;
    }

    /// <summary>
    /// A DMS link of a file: its item id and the link the DMS generated for it, written as the link.
    /// </summary>
    internal class DMSLink
    {
        public DMSLink(string itemId, string link)
        {
            ItemId = itemId;
            Link = link;
        }

        public string ItemId { get; }

        public string Link { get; }

        public override string ToString()
        {
            return Link;
        }
    }
}
