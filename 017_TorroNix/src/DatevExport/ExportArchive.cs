namespace TorroNix.DatevExport
{
    internal class ExportArchive
    {

    }
}
