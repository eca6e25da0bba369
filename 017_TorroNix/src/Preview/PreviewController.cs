namespace TorroNix.Preview
{
    internal class PreviewController
    {

    }
}
