namespace TorroNix.Preview
{
    internal interface INestedPreviewController
    {

    }
}
