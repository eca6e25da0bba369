namespace TorroNix.SystemItems
{
    /// <summary>
    /// Bit flags: members combine, so each one keeps its own bit.
    /// </summary>
    [System.Flags]
    public enum AllowedActionFlags
    {
        None = 0,
        AllowGoto = 1 << 0,
        ForFolderView = 1 << 1,
        ForFolderViewFreeArea = 1 << 2,
        ForToolbar = 1 << 3,
        HasRootConnection = 1 << 4
    }
}
