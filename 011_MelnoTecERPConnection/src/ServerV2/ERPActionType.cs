namespace MelnoTec.ERP.Connection.ServerV2
{
    using System.Reflection;

    /// <summary>
    /// Filenames must still be public
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum ERPActionType
    {
        /// <summary>
        /// Values must stay equal to the public ERPActionType so that casts between the two enums
        /// keep their meaning.
        /// </summary>
        Unknown = 0,
        Create = 1,
        Edit = 2,
        Delete = 3,
        Import = 4,
        ViewExport = 5,
        Export = 6,
        CreateFgnEntry = 7,
        Clone = 8,
        EditRefEntry = 9,
        View = 10,
        EditExtRefEntry = 11,
        SelectRef = 12,
        RemoveRef = 13,
        Scan = 14,
        PrepareScan = 15,
        Group = 16,
        Separator = 17, // special element used to space out context menu items
        ExclusiveAction = 18, // action will be performed with exclusive access on the source. This may be a lock and/or DB locking of each entity
        DirectScan = 19,
        DirectScanEdit = 20,
        SelectFileAndCreate = 21,
        Destroy = 22,
        Analyze = 23,
        GetImportTemplate = 24,
        ViewRefEntry = 25,
        DialogConfig = 26,
        // Names the import robot uses for the members above
        ScanImport = Scan,
        POST_MAIL = Import,
        A_VIEW_ACTION = View
    }
}
