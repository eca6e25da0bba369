namespace TorroNix.QueryItems
{
    internal enum SearchExpressionVersion
    {

    }
}
