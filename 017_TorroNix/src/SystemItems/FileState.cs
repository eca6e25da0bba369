namespace TorroNix.SystemItems
{
    internal enum FileState
    {
        Archived,
        Created,
        Expired,
        Modified,
        None,
        OnVersion,
        Open,
        Unknown
    }
}
