namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// The editor of the item selected in the field management (a field or a field group): valid,
    /// changed, revert and save.
    /// </summary>
    internal interface IEditObject
    {
        bool IsValid { get; }

        bool HasChanges { get; }

        void RevertChanges();

        bool SaveChanges();
    }
}
