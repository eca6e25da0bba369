namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// A model whose view shows a path bar (the toolbar template selector gives it the path toolbar).
    /// </summary>
    internal interface IFSModel
    {
    }
}
