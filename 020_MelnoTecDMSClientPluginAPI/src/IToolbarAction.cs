namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Group or built-in slot in which a toolbar action appears.
    /// </summary>
    public enum ToolbarEntryType
    {
        SubMenu,
        Add,
        Open,
        Edit,
        StopCheckout,
        CreateVersion,
        Delete,
        New,
        Send,
        Compare,
        Advanced,
        DMS,
        View,
        Scan,
        Update,
        WebPresence,
        // Entry types an ExeActions entry names in its settings (006 ExeActionConfig.ParseExeButtonEntryType)
        AllButtons,
        Document,
        DocTab,
        Accounting,
        AccountingAddConfiguration,
        AccountingEditConfiguration,
        AccountingDeleteConfiguration,
        AccountingCollectionConfiguration,
        AccountingArchiveConfiguration,
        AccountingReportConfiguration,
        DataItem,
        OrderItem,
        StartItemAdministration,
        StartItemRevision
    }

    public interface IToolbarAction : IMenuAction
    {
        ToolbarEntryType Type { get; }

        string ToolTip { get; }
    }
}
