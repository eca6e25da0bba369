namespace TorroNix.QueryItems
{
    internal enum QueryStatementQueryType
    {
        Date,
        DateTime,
        Default,
        Selection,
        State,
        YesNo
    }
}
