namespace TorroNix.Views
{
    internal class ShowHtml
    {

    }
}
