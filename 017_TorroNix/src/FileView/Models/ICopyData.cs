namespace TorroNix.FileView.Models
{
    internal interface ICopyData
    {

    }
}
