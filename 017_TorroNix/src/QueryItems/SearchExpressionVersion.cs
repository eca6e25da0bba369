namespace TorroNix.QueryItems
{
    public enum SearchExpressionVersion
    {

    }
}
