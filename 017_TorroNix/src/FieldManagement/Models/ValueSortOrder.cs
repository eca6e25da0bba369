namespace TorroNix.FieldManagement.Models
{
    internal enum ValueSortOrder
    {
        Alphanumeric,
        Custom,
        Natural
    }
}
