namespace TorroNix.FileView.Models
{
    internal interface IPreviewControllerInt
    {

    }
}
