namespace TorroNix.FileView
{
    /// <summary>
    /// Conditions of the file view's context menu entries, as names in the allowed-actions list
    /// (FileSystemViewModel.AddMenuStates adds those it can join; the entries needing the others stay hidden).
    /// </summary>
    internal static class FSContextMenuActions
    {
        /// <summary>
        /// The values are matched by text against the names in the allowed-actions list. Changing
        /// one hides the entries that depend on it. As consts, they are compiled into their
        /// callers.
        /// </summary>
        public const string FileItems = "FileItems";
        public const string FileItemsBlocked = "FileItemsBlocked";
        public const string FileItemsCheckoutPossible = "FileItemsCheckoutPossible";
        public const string FileItemsCompareAllowed = "FileItemsCompareAllowed";
        public const string FileItemsDATEV = "FileItemsDATEV";
        public const string FileItemsDamsSupport = "FileItemsDamsSupport";
        public const string FileItemsEditAllowed = "FileItemsEditAllowed";
        public const string FileItemsMailAllowed = "FileItemsMailAllowed";
        public const string FileItemsOpenAllowed = "FileItemsOpenAllowed";
        public const string FileItemsOpenAllowedWhenBlocked = "FileItemsOpenAllowedWhenBlocked";
        public const string FileItemsVersioningSupport = "FileItemsVersioningSupport";
        public const string FileTaggedItems = "FileTaggedItems";
        public const string FolderItems = "FolderItems";
        public const string FolderItemsBlocked = "FolderItemsBlocked";
        public const string FolderItemsMailAllowed = "FolderItemsMailAllowed";
        public const string FolderItemsMetadataFilter = "FolderItemsMetadataFilter";
        public const string FolderItemsMetadataSet = "FolderItemsMetadataSet";
        public const string NotFolderItems = "NotFolderItems";
        public const string SearchItems = "SearchItems";
        public const string TaggedItems = "TaggedItems";
    }
}
