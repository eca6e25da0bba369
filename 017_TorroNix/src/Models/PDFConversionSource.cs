namespace TorroNix.Models
{
    internal enum PDFConversionSource
    {
        MainService,
        Unrestricted,
        Upload
    }
}
