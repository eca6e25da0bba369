using TorroNix.SystemItems;

namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// The field management view as its model reaches it.
    /// </summary>
    internal interface IFieldMgmtService
    {
        void TrySelectItem(BaseItem parent, string id);
    }
}
