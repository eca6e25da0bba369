namespace TorroNix.Models
{
    public enum PDFConversionSource
    {
        MainService,
        Unrestricted,
        Upload
    }
}
