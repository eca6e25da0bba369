namespace TorroNix.SystemItems
{
    /// <summary>
    /// The default value (0) is Archived, not None.
    /// </summary>
    public enum FileState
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
