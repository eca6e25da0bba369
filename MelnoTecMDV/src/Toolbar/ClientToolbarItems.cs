namespace TorroNix.Toolbar
{
    /// <summary>
    /// Icon names of the client's own toolbar buttons.
    /// </summary>
    internal static class ClientToolbarItems
    {
        public const string INSERT = "Add";
        public const string NEW_FOLDER = "FolderAdd";
        public const string DELETE = "Delete";
        public const string SAVE = "Save";
        public const string UNDO = "Undo";
        public const string CLOSE = "Close";
    }
}
