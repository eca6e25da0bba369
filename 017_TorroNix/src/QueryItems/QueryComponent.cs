namespace TorroNix.QueryItems
{
    internal class QueryComponent
    {

    }
}
