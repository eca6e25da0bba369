namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    /// <summary>
    /// A view action of the designer that may open, or be opened from, another action's dialog.
    /// </summary>
    internal interface IViewDialogActionModel
    {
        bool IsActionChild { get; }
        bool IsActionParent { get; }
    }
}
