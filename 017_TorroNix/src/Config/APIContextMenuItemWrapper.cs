namespace TorroNix.Config
{
    internal class APIContextMenuItemWrapper
    {

    }
}
