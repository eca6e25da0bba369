namespace TorroNix.SystemItems
{
    internal interface IActionItem
    {

    }
}
