namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
    /// <summary>
    /// An entry of an application menu.
    /// </summary>
    internal interface ISubMenuItem
    {
        bool IsVisibleAppMenu { get; }
    }
}
