namespace TorroNix.DatevExport
{
    internal class ExportLedger
    {

    }
}
