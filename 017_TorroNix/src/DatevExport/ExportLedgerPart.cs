namespace TorroNix.DatevExport
{
    internal class ExportLedgerPart
    {

    }
}
