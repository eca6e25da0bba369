namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// The type-specific configuration editor of a field (line mask/length, selection values): valid,
    /// changed, and the configuration string it gives the field.
    /// </summary>
    internal interface IConfigModel
    {
        bool IsValid { get; }

        bool HasChanges { get; }

        string GetConfig();
    }
}
