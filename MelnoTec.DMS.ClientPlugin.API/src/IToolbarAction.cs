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
        StartItemRevision,
        // Names the ERP plug-in (026) uses
        ContextMenu = 30, Actions = 31, EditActions = 32, ViewActions = 33, DeleteActions = 34, Import = 35,
        DefaultActions = 36,
        // Names the desktop client (017) uses
        ConfigEntry, Server, DefaultAction, History, ConfigInfo, AnyDownload, ViewType, Upwards, Print,
        // and its other names for New, Send, CreateVersion and StopCheckout, as the default texts tell (New..., Send Link, Save Version, Cancel Checkout / Freigeben)
        Directory = New, Mail = Send, Version = CreateVersion, Versions = CreateVersion, CheckInCancelDelete = StopCheckout, Lock = StopCheckout,
    }

    public interface IToolbarAction : IMenuAction
    {
        ToolbarEntryType Type { get; }

        string ToolTip { get; }
    }
}
