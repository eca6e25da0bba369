namespace TorroNix.QueryItems
{
    internal class QuerySon
    {

    }
}
