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
        WebPresence
    }

    public interface IToolbarAction : IMenuAction
    {
        ToolbarEntryType Type { get; }

        string ToolTip { get; }
    }
}
