namespace TorroNix.QueryItems
{
    /// <summary>
    /// A marker interface with no members.
    /// </summary>
    internal interface QuerySon
    {

    }
}
