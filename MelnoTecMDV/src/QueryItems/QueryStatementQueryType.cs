namespace TorroNix.QueryItems
{
    /// <summary>
    /// Values follow member order (Date 0 to YesNo 5), so inserting a member shifts the values of
    /// those after it.
    /// </summary>
    public enum QueryStatementQueryType
    {
        Date,
        DateTime,
        Default,
        Selection,
        State,
        YesNo
    }
}
